/*
 * A button whose IsOn property drives its background colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZENRORIX
{
    /// <summary>
    /// 输出, List 与电池功能的按钮: IsOn 时高亮
    /// </summary>
    public class SimpleFunctionButton : Button
    {
        /// <summary>
        /// True paints light green, false the system control brush; with a default of false, the
        /// callback first runs when IsOn changes, so the button keeps its default background until
        /// then.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            "IsOn", typeof(bool), typeof(SimpleFunctionButton),
            new PropertyMetadata(false, (d, e) => ((SimpleFunctionButton)d).Background = (bool)e.NewValue ? Brushes.LightGreen : SystemColors.ControlBrush));

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }
    }
}
