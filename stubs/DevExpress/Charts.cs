// Stand-in for DevExpress WPF charts (not served by any registry): a ChartControl holding an XYDiagram2D with its
// axes, panes, constant lines and line series bound to data. It keeps the data and the ranges the project reads;
// it draws no chart (no rendering engine) and ExportToImage saves what the control shows.
using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Charts
{
    /// <summary>A part of a chart: a Freezable, so that its bindings see the chart's DataContext.</summary>
    public abstract class ChartElement : Freezable
    {
        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    [ContentProperty("Diagram")]
    public class ChartControl : ContentControl
    {
        public XYDiagram2D Diagram { get => Content as XYDiagram2D; set { Content = value; } }

        /// <summary>
        /// DevExpress exports the drawn chart. This stub renders the control's own visual tree,
        /// which draws no series.
        /// </summary>
        public void ExportToImage(string filePath) { Export(filePath, Path.GetExtension(filePath)); }

        public void ExportToImage(string filePath, ImageExportOptions options) { Export(filePath, "." + options.Format); }

        void Export(string filePath, string kind)
        {
            int w = Math.Max(1, (int)Math.Ceiling(ActualWidth)), h = Math.Max(1, (int)Math.Ceiling(ActualHeight));
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                var rect = new Rect(0, 0, w, h);
                dc.DrawRectangle(Brushes.White, null, rect);
                dc.DrawRectangle(new VisualBrush(this), null, rect);
            }
            var bitmap = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            kind = (kind ?? "").ToLowerInvariant();
            BitmapEncoder encoder = kind == ".png" ? new PngBitmapEncoder() : kind == ".bmp" ? new BmpBitmapEncoder() : (BitmapEncoder)new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(filePath)) encoder.Save(stream);
        }
    }

    [ContentProperty("Series")]
    public class XYDiagram2D : FrameworkElement
    {
        static readonly DependencyPropertyKey SeriesPropertyKey = DependencyProperty.RegisterReadOnly("Series", typeof(FreezableCollection<LineSeries2D>), typeof(XYDiagram2D), null);
        public static readonly DependencyProperty DefaultPaneProperty = DependencyProperty.Register("DefaultPane", typeof(Pane), typeof(XYDiagram2D));
        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register("AxisX", typeof(AxisX2D), typeof(XYDiagram2D),
            new PropertyMetadata(null, OnAxisChanged));
        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register("AxisY", typeof(AxisY2D), typeof(XYDiagram2D),
            new PropertyMetadata(null, OnAxisChanged));

        public FreezableCollection<LineSeries2D> Series => (FreezableCollection<LineSeries2D>)GetValue(SeriesPropertyKey.DependencyProperty);
        public Pane DefaultPane { get => (Pane)GetValue(DefaultPaneProperty); set => SetValue(DefaultPaneProperty, value); }
        public AxisX2D AxisX { get => (AxisX2D)GetValue(AxisXProperty); set => SetValue(AxisXProperty, value); }
        public AxisY2D AxisY { get => (AxisY2D)GetValue(AxisYProperty); set => SetValue(AxisYProperty, value); }
        public AxisX2D ActualAxisX => AxisX ?? (AxisX = new AxisX2D());
        public bool EnableAxisXNavigation { get; set; }

        public XYDiagram2D() => SetValue(SeriesPropertyKey, new FreezableCollection<LineSeries2D>());

        static void OnAxisChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Axis2D axis) axis.Diagram = (XYDiagram2D)d;
        }

        // Navigation (scrolling, zooming) needs a drawn chart: these change nothing here.
        public void SetAxisYRange(AxisRangePositions positions) { }
        /// <summary>
        /// DevExpress scrolls the X axis here; this stub keeps no visual range, so
        /// ActualVisualRange still follows the data.
        /// </summary>
        public void ScrollAxisXTo(double position) { }
        public void ZoomIntoRectangle(Rect rectangle) { }
    }

    public class Pane : ChartElement
    {
    }

    public class ConstantLine : ChartElement
    {
    }

    public abstract class Axis2D : ChartElement
    {
        static readonly DependencyPropertyKey ConstantLinesInFrontPropertyKey = DependencyProperty.RegisterReadOnly("ConstantLinesInFront", typeof(FreezableCollection<ConstantLine>), typeof(Axis2D), null);

        public FreezableCollection<ConstantLine> ConstantLinesInFront => (FreezableCollection<ConstantLine>)GetValue(ConstantLinesInFrontPropertyKey.DependencyProperty);
        public AxisRange ActualWholeRange { get; }
        public AxisRange ActualVisualRange { get; }
        internal XYDiagram2D Diagram;

        protected Axis2D()
        {
            SetValue(ConstantLinesInFrontPropertyKey, new FreezableCollection<ConstantLine>());
            ActualWholeRange = new AxisRange(this);
            ActualVisualRange = new AxisRange(this);
        }

        /// <summary>The greatest DateTime of the series' arguments (values for the Y axis); DateTime.Now when there is none.</summary>
        internal object DataMax()
        {
            DateTime? limit = null;
            if (Diagram != null)
                foreach (LineSeries2D series in Diagram.Series)
                {
                    string member = this is AxisX2D ? series.ArgumentDataMember : series.ValueDataMember;
                    if (!(series.DataSource is IEnumerable items) || string.IsNullOrEmpty(member)) continue;
                    lock (items)
                        foreach (object item in items)
                            if (item?.GetType().GetProperty(member)?.GetValue(item) is DateTime t && (limit == null || t > limit)) limit = t;
                }
            return limit ?? DateTime.Now;
        }
    }

    public class AxisX2D : Axis2D
    {
        public bool StickToEdge { get; set; }
    }

    public class AxisY2D : Axis2D
    {
    }

    /// <summary>A range of an axis: the data's, until SetMinMaxValues fixes it.</summary>
    public class AxisRange
    {
        readonly Axis2D axis;
        object max;

        internal AxisRange(Axis2D axis) { this.axis = axis; }

        public object ActualMaxValue => max ?? axis.DataMax();
        public bool AutoSideMargins { get; set; }

        /// <summary>
        /// DevExpress sets both bounds; this stub ignores minValue and keeps only the maximum.
        /// </summary>
        public void SetMinMaxValues(object minValue, object maxValue)
        {
            max = maxValue;
        }
    }

    public class AxisRangePositions
    {
        public AxisRangePositions(double start, double end) { }
    }

    public class XYDiagram2DBeforeZoomEventArgs : EventArgs
    {
    }

    /// <summary>A line of the data in DataSource: ArgumentDataMember and ValueDataMember name the properties of its items.</summary>
    public class LineSeries2D : ChartElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(object), typeof(LineSeries2D));
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(LineSeries2D));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register("Visible", typeof(bool), typeof(LineSeries2D), new PropertyMetadata(true));

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayName { get => (string)GetValue(DisplayNameProperty); set => SetValue(DisplayNameProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public string ArgumentDataMember { get; set; }
        public string ValueDataMember { get; set; }
    }
}

namespace DevExpress.XtraPrinting
{
    public class ImageExportOptions
    {
        public ImageExportOptions(System.Drawing.Imaging.ImageFormat format) { Format = format; }
        public System.Drawing.Imaging.ImageFormat Format { get; set; }
    }
}
