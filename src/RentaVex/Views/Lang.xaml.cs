/*
 * Switches the display language: the checked radio button picks a code stored on the
 * application-wide Lang_Converter resource and the matching UI culture for the current thread.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using RentaVex.Language;

namespace RentaVex.Views
{
    public partial class Lang : UserControl
    {
        public Lang()
        {
            InitializeComponent();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // FindResource throws when no resource has this key.
            XLanguageConvert converter = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            // Any sender other than langen or langtn, including the simplified Chinese button,
            // selects simplified Chinese.
            if (sender == langen)
            {
                converter.lang = XLanguage.ENGLISH;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            }
            else if (sender == langtn)
            {
                converter.lang = XLanguage.TRADITIONAL_CHINESE;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-TW");
            }
            else
            {
                converter.lang = XLanguage.SIMPLE_CHINESE;
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
            }
        }
    }
}
