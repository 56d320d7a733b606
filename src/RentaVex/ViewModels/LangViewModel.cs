/*
 * Syncs the language selection view with the current language: the Load command ticks the option
 * matching the converter's language.
 */
using System.Resources;


using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.Windows.Controls;

using RentaVex.Language;
using RentaVex.Views;

namespace RentaVex.ViewModels
{
    public class LangViewModel : ViewModelBase 
    {
        [Command]
        public void Load(Lang a)
        {
            XLanguageConvert lgcon = Application.Current.FindResource("Lang_Converter") as XLanguageConvert;
            // Only English and traditional Chinese are matched explicitly; any other language
            // value ticks langcn.
            if (lgcon.lang == XLanguage.ENGLISH)
            {
                a.langen.IsChecked = true;
            }
            else if (lgcon.lang == XLanguage.TRADITIONAL_CHINESE)
            {
                a.langtn.IsChecked = true;
            }
            else
            {
                a.langcn.IsChecked = true;
            }

        }
    }
}
