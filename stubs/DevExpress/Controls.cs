// Stand-in for DevExpress WPF controls (not served by any registry): windows, buttons, bars, editors, docking
// and layout items, each the nearest WPF control with the members the project sets or calls.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Plain WPF controls imitate DevExpress ones, so DevExpress themes and most of its behaviour
    /// are absent; ThemedWindow here is a bare Window, unlike DevExpress's ThemedWindow with its
    /// themed title bar.
    /// </summary>
    public class ThemedWindow : Window
    {
    }

    public class SimpleButton : Button
    {
    }

    public static class DXMessageBox
    {
        /// <summary>
        /// Shows the standard WPF MessageBox rather than a DevExpress-themed dialog.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => MessageBox.Show(messageBoxText, caption, button, icon);
    }

    /// <summary>A template that shows a header (bound to a property of the control) beside the control's content.</summary>
    static class HeaderedTemplate
    {
        public static ControlTemplate Create(Type owner, string headerProperty, Dock dock)
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(DockPanel.DockProperty, dock);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 2));
            header.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            header.SetBinding(ContentPresenter.ContentProperty, new Binding(headerProperty) { RelativeSource = RelativeSource.TemplatedParent });
            root.AppendChild(header);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            return new ControlTemplate(owner) { VisualTree = root };
        }
    }
}

namespace DevExpress.Xpf.Bars
{
    public enum BarItemAlignment { Default, Far }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
    }

    /// <summary>A menu bar; items aligned Far go to its right end.</summary>
    public class MainMenuControl : Menu
    {
        public MainMenuControl()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.SetValue(DockPanel.LastChildFillProperty, false);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    public abstract class BarItem : MenuItem
    {
        BarItemAlignment alignment;

        /// <summary>Its Header.</summary>
        public object Content { get => Header; set { Header = value; } }

        public BarItemAlignment Alignment
        {
            get => alignment;
            set { alignment = value; DockPanel.SetDock(this, value == BarItemAlignment.Far ? Dock.Right : Dock.Left); }
        }

        public event ItemClickEventHandler ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }

    public class BarSubItem : BarItem
    {
    }

    /// <summary>A check item; those of one GroupIndex (0 or more) under one parent are checked one at a time.</summary>
    public class BarCheckItem : BarItem
    {
        public int GroupIndex { get; set; } = -1;

        protected override void OnClick()
        {
            IsChecked = GroupIndex >= 0 || !IsChecked;
            base.OnClick();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (GroupIndex < 0 || !(Parent is ItemsControl parent)) return;
            foreach (object o in parent.Items)
                if (o is BarCheckItem other && other != this && other.GroupIndex == GroupIndex) other.IsChecked = false;
        }
    }
}

namespace DevExpress.Xpf.Editors
{
    public class TextEdit : TextBox
    {
    }

    public class ListBoxEdit : ListBox
    {
    }

    /// <summary>A decimal editor: Value (two-way by default) kept within MinValue..MaxValue; the text is read
    /// (invariant culture) on Enter and when the focus leaves.</summary>
    public class SpinEdit : TextBox
    {
        /// <summary>
        /// No spin buttons are drawn, unlike DevExpress's SpinEdit; the value changes only through
        /// typed text or binding.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(decimal), typeof(SpinEdit),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpinEdit)d).ShowValue(), (d, v) => ((SpinEdit)d).Clamp((decimal)v)));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal?), typeof(SpinEdit),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(decimal?), typeof(SpinEdit),
            new PropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public decimal? MinValue { get => (decimal?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public decimal? MaxValue { get => (decimal?)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        public SpinEdit() { ShowValue(); }

        object Clamp(decimal v)
        {
            if (MinValue.HasValue && v < MinValue.Value) v = MinValue.Value;
            if (MaxValue.HasValue && v > MaxValue.Value) v = MaxValue.Value;
            return v;
        }

        void ShowValue() { Text = Value.ToString(CultureInfo.InvariantCulture); }

        void Commit()
        {
            if (decimal.TryParse(Text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out decimal v)) Value = v;
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Commit();
            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }
    }
}

namespace DevExpress.Xpf.Docking
{
    /// <summary>
    /// Only hosts its content, with no docking or floating panels as in DevExpress.
    /// </summary>
    public class DockLayoutManager : ContentControl
    {
    }

    /// <summary>Shares its space equally among its panels, side by side or one above the other.</summary>
    public class LayoutGroup : UniformGrid
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LayoutGroup),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((LayoutGroup)d).ApplyOrientation()));

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public LayoutGroup() { ApplyOrientation(); }

        /// <summary>
        /// Panels get fixed equal shares with no splitters, unlike DevExpress, where users drag
        /// between panels to resize them.
        /// </summary>
        void ApplyOrientation()
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            Rows = horizontal ? 1 : 0;
            Columns = horizontal ? 0 : 1;
        }
    }

    /// <summary>A panel's content; the project sets no caption, so it only takes ShowCaption.</summary>
    public class LayoutPanel : ContentControl
    {
        /// <summary>
        /// Stored but never read: no caption bar is drawn whatever its value, where DevExpress
        /// shows one when it is true.
        /// </summary>
        public bool ShowCaption { get; set; } = true;
    }
}

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutControl : StackPanel
    {
    }

    /// <summary>Content with its Label before it.</summary>
    public class LayoutItem : ContentControl
    {
        static readonly ControlTemplate template = DevExpress.Xpf.Core.HeaderedTemplate.Create(typeof(LayoutItem), "Label", Dock.Left);

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(LayoutItem));

        public object Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public LayoutItem() { Template = template; }
    }
}
