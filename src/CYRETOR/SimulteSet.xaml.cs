/*
 * Modal picker: the confirm button stores the selected item of type as a SupportFamily and closes
 * with a true result, and the other button closes with false.
 */
using ZENRORIX.Models;
using System.Windows;
using System.Windows.Controls;

namespace CYRETOR
{
    /// <summary>
    /// SimulteSet.xaml 的交互逻辑
    /// </summary>
    public partial class SimulteSet : DevExpress.Xpf.Core.ThemedWindow
    {
        public SupportFamily family;
        public SimulteSet()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // family is set before DialogResult because in a dialog, assigning DialogResult closes
            // the window, and the caller reads family after ShowDialog returns.
            family = (SupportFamily)type.SelectedItem;
            DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
