/*
 * Holds one text in simplified Chinese, traditional Chinese and English and picks one by a numeric
 * code; XLanguageConvert applies that choice to bound values through its lang field, which the
 * Lang view sets when a language button is checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RentaVex.Language
{
    /// <summary>
    /// 一段文字的简体, 繁体与英文
    /// </summary>
    public class XLanguage
    {
        public const int SIMPLE_CHINESE = 0;
        public const int ENGLISH = 1;
        public const int TRADITIONAL_CHINESE = 2;

        public string cn { get; set; }
        public string tn { get; set; }
        public string en { get; set; }

        public string get(int lang)
        {
            // Any code other than 1 or 2, for example -1 or 7, falls through to the simplified
            // Chinese text.
            if (lang == ENGLISH)
                return en;
            if (lang == TRADITIONAL_CHINESE)
                return tn;
            return cn;
        }
    }

    /// <summary>
    /// XLanguage → 当前语言 (lang) 的文字
    /// </summary>
    public class XLanguageConvert : IValueConverter
    {
        public int lang;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var x = value as XLanguage;
            // Values that are not XLanguage, null included, pass through unchanged.
            return x == null ? value : x.get(lang);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
