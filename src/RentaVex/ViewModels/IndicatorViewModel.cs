/*
 * Holds one indicator's display settings as bindable properties; each value lives in the base
 * class's property store, and its setter raises change notification.
 */
using DevExpress.Mvvm;
using System.Windows.Media;

namespace RentaVex.ViewModels
{
    public class IndicatorViewModel : ViewModelBase
    {
        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public bool Visible
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public Color LineColor
        {
            get { return GetValue<Color>(); }
            set { SetValue(value); }
        }
        public int LineWidth 
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
    }
}
