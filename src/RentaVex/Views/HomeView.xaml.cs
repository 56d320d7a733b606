/*
 * Code-behind for the chart view. Once loaded, it narrows the X axis to the last minute of data.
 * Context menu items export the chart as an image file, or toggle X-axis navigation and reset the
 * zoom. The run and edit buttons pass their Tag as a mode number to the HomeViewModel before
 * calling its action.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using DevExpress.Xpf.Charts;
using Microsoft.Win32;
using RentaVex.ViewModels;

namespace RentaVex.Views {
    /// <summary>
    /// HomeView.xaml 的交互逻辑
    /// </summary>
    public partial class HomeView : UserControl {
        public HomeView() {
            InitializeComponent();
            // Waits for Loaded so the diagram and its axis ranges exist before the visual range is
            // set.
            Loaded += (s, e)=> {
                SetVisualRange();
            };
        }

        /// <summary>
        /// Example: if the whole range ends at 12:05:00, the visible range becomes 12:04:00 to
        /// 12:05:00. The cast requires a date-time X axis and throws otherwise.
        /// </summary>
        public void SetVisualRange() {
            AxisX2D axisX=((XYDiagram2D)chartControl.Diagram).ActualAxisX;
            var dt = (DateTime)axisX.ActualWholeRange.ActualMaxValue;
            axisX.ActualVisualRange.SetMinMaxValues(dt.AddMinutes(-1), dt);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "JPG Image|*.jpg";
            // ShowDialog returns a nullable bool, so a cancelled or dismissed dialog exports
            // nothing.
            if (dlg.ShowDialog() == true) {
                chartControl.ExportToImage(dlg.FileName);
            }
        }

        /// <summary>
        /// Renders at 96 dpi with 100 pixels added to the height, so a 400×300 element becomes a
        /// 400×400 bitmap, with fractional sizes truncated. Any missing folder is created, and
        /// File.Create overwrites an existing file.
        /// </summary>
        private void GetPicFromControl(FrameworkElement element, String outputPath) {
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                (int)element.ActualWidth,    //width 
                (int)(element.ActualHeight + 100),  //height 
                96, 96, //dpi_x , dpi_y 
            PixelFormats.Pbgra32 // pixelformat 
            );
            rtb.Render(element);

            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));

            if (!Directory.Exists(Path.GetDirectoryName(outputPath))) {
                Directory.CreateDirectory(Path.GetDirectoryName(outputPath));
            }

            using (FileStream fileStream = File.Create(outputPath)) {
                encoder.Save(fileStream);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e) {
            var diagram = chartControl.Diagram as XYDiagram2D;
            if (diagram != null) {
                // After toggling navigation, resets the Y range, scrolls X to the start and zooms
                // to the whole diagram, so each toggle leaves an unzoomed view.
                diagram.EnableAxisXNavigation = !diagram.EnableAxisXNavigation;
                diagram.SetAxisYRange(new AxisRangePositions(0, 0));
                diagram.ScrollAxisXTo(0);
                diagram.ZoomIntoRectangle(new System.Windows.Rect(0, 0, diagram.ActualWidth, diagram.ActualHeight));
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e) {
        }

        private void digitGrid_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        private void output_Click(object sender, RoutedEventArgs e) {
            (DataContext as HomeViewModel)?.outputchange();
        }

        private void run_Click(object sender, RoutedEventArgs e) {
            var vm = DataContext as HomeViewModel;
            if (vm == null) return;
            // The Tag must be a string holding an integer, or int.Parse throws. The mode is set
            // first so that EnableList sees it.
            vm.mode = int.Parse((string)((FrameworkElement)sender).Tag);
            vm.EnableList();
        }

        private void edit_Click(object sender, RoutedEventArgs e) {
            var vm = DataContext as HomeViewModel;
            if (vm == null) return;
            vm.mode = int.Parse((string)((FrameworkElement)sender).Tag);
            vm.edit();
        }
    }
}
