/*
 * Holds one bindable, change-notifying IsOnline flag and nothing more.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

namespace RentaVex.ViewModels
{
    public class ViewModel2:ViewModelBase
    {
        public ViewModel2() : base()
        {

        }
        public bool IsOnline { get => GetValue<bool>(); set => SetValue(value); }

    }
}
