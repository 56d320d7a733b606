/*
 * Hosts a DXUserControl as window content and relays closing in both directions. The control
 * raises closed with a bool, which becomes the window's DialogResult. When the window closes
 * without a true result, it forwards Closing to the control's closing subscribers, which may
 * cancel it through the CancelEventArgs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RentaVex
{
    /// <summary>
    /// DXWindow1.xaml 的交互逻辑
    /// </summary>
    public partial class DXWindow1 : DevExpress.Xpf.Core.ThemedWindow
    {
        private DXUserControl m_a = null;
        private bool bresult = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="a">子窗 如果是弹出窗可订阅 closing 事件处理关闭 </param>
        public DXWindow1(DXUserControl a)
        {
            InitializeComponent();
            this.Closing += new System.ComponentModel.CancelEventHandler(DXWindow1_Closing);
            this.Closed += new System.EventHandler(this.DXWindow1_Closed);
            host.Content = a;
            a.closed += A_closed;
            this.m_a = a;
        }

        private void DXWindow1_Closed(object sender, System.EventArgs e)
        {
        }

        private void DXWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close caused by a true result skips the control's closing handlers, so they cannot
            // veto an accepted dialog.
            if (DialogResult != true)
            {
                m_a?.onclosing(sender, e);
            }
        }

        private void A_closed(object sender, bool e)
        {
            // Setting DialogResult closes a window shown through ShowDialog; a false result still
            // passes through Closing and reaches the control's handlers.
            DialogResult = e;
        }
    }

    public class DXUserControl : UserControl
    {
        public delegate void BoolHandler(object sender, bool e);
        public event BoolHandler closed;

        public event System.ComponentModel.CancelEventHandler closing;

        protected void onclosed(object sender, bool e)
        {
            closed?.Invoke(sender, e);
        }

        public void onclosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            closing?.Invoke(sender, e);
        }
    }
}
