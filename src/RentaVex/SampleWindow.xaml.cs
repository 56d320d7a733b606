/*
 * Dialog for editing a sampling period held as a double. The spin editor shows the period as a
 * decimal. OK converts the editor's value back into m_time and returns true. Cancel or Escape
 * closes the dialog and leaves m_time at the value passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RentaVex
{
    /// <summary>
    /// SampleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SampleWindow : DevExpress.Xpf.Core.ThemedWindow
    {
        /// <summary>
        /// 返回采样周期
        /// </summary>
        public double m_time;

        public SampleWindow(double a)
        {
            InitializeComponent();
            m_time = a;
            // Convert.ToDecimal throws OverflowException for NaN, infinities, or doubles outside
            // decimal range, so the caller must pass a finite, in-range period.
            spinEdt.Value = Convert.ToDecimal(a);
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {
            m_time = Convert.ToDouble(spinEdt.Value);

            this.DialogResult = true;
            this.Close();
        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ThemedWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void ThemedWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter reuses the OK path and Escape the cancel path, each with null event args,
                // which those handlers do not read.
                this.SimpleButton_Click(sender, null);
            }
            else if (e.Key == Key.Escape)
            {
                this.SimpleButton_Click_1(sender, null);
            }
        }
    }
}
