/*
 * Dialog for editing a name. It starts with the given text, a reset button restores the default,
 * and Enter and Escape act like the OK and cancel buttons. m_name changes only when OK accepts a
 * non-empty text of at most 30 characters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RentaVex
{
    /// <summary>
    /// NameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NameWindow : DevExpress.Xpf.Core.ThemedWindow
    {
        /// <summary>
        /// 所设置工步文件名
        /// </summary>
        public string m_name;
        private string m_default;

        public NameWindow(string a,string b)
        {
            InitializeComponent();
            m_name = a;
            m_default = b;
            edit.Text = a;
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            string str = edit.Text;

            // 检查文件名是否为空或过长
            if (string.IsNullOrEmpty(str) || str.Length > 30)
                return;
            // Reached only for 1 to 30 characters; otherwise the click returns silently, the
            // dialog stays open, and m_name is unchanged.
            m_name = str;
            this.DialogResult = true;
            this.Close();
        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, and m_name keeps
            // its initial value.
            this.Close();
        }

        private void ThemedWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void SimpleButton_Click_2(object sender, RoutedEventArgs e)
        {
            edit.Text = m_default;
        }

        private void ThemedWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Null event args are passed in, and neither click handler reads them.
                this.SimpleButton_Click(sender, null);
            }
            else if (e.Key == Key.Escape)
            {
                this.SimpleButton_Click_1(sender, null);
            }
        }
    }
}
