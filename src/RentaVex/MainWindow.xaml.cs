/*
 * Code-behind for the main window. The constructor shows the assembly version in the title label
 * and stores the instance in a static field. Closing asks for confirmation while any instrument
 * view model reports a connection, and the Closed handler then disconnects and exits through the
 * main view model. The language menu items switch the shared language converter resource and the
 * UI culture of the current thread.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using RentaVex.Language;
using RentaVex.ViewModels;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RentaVex {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : ThemedWindow {
        /// <summary>
        /// Holds the most recently constructed window and stays null until a constructor has
        /// finished.
        /// </summary>
        public static MainWindow m_window;

        public MainWindow() {
            InitializeComponent();
            titleversion.Content = string.Format("{0} Beta", Assembly.GetExecutingAssembly().GetName().Version);
            m_window = this;
        }
        public void CopyCommand() {

        }

        public void Copy() {

        }
        private void Grid_KeyDown(object sender, KeyEventArgs e) {

        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// Resolved again on every access from the main view's DataContext, and null when that is
        /// not a MainViewModel, so each handler checks it first.
        /// </summary>
        private RentaVex.ViewModels.MainViewModel model => mainview.DataContext as RentaVex.ViewModels.MainViewModel;

        private void ThemedWindow_Closing(object sender, CancelEventArgs e) {
            if (model == null) {
                return;
            }
            bool connect = false;
            // Stops at the first connected instrument, because one is enough to require
            // confirmation.
            foreach (InstrViewModel instrViewModel in model.InstrViewModels) {
                if (instrViewModel.Connected) {
                    connect = true;
                    break;
                }
            }
            if (connect) {
                XLanguageConvert convert = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
                // The prompt text comes from the Lang_RunningContinue resource in the converter's
                // current language. Any answer other than OK cancels the close and keeps the
                // window open.
                if (DXMessageBox.Show((Application.Current.FindResource("Lang_RunningContinue") as XLanguage).get(convert.lang), base.Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) {
                    e.Cancel = true;
                }
            }
        }

        private void ThemedWindow_Closed(object sender, EventArgs e) {
            // Runs only when the close was not cancelled. All instruments are disconnected before
            // exit is called, and both calls are skipped when there is no model.
            model?.alldiscon();
            model?.allexit();
        }

        /// <summary>
        /// Each language handler sets the converter's language and the UI culture, which changes
        /// only the thread running the handler.
        /// </summary>
        private void langcn_ItemClick(object sender, ItemClickEventArgs e) {
            XLanguageConvert converter = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            converter.lang = XLanguage.SIMPLE_CHINESE;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
        }

        private void langtn_ItemClick(object sender, ItemClickEventArgs e) {
            XLanguageConvert converter = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            converter.lang = XLanguage.TRADITIONAL_CHINESE;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
        }

        private void langen_ItemClick(object sender, ItemClickEventArgs e) {
            XLanguageConvert converter = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            converter.lang = XLanguage.ENGLISH;
        }
    }
}
