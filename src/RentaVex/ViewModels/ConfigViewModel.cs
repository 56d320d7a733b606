/*
 * Keeps one shared view model, created when the type loads, and offers a command that shows a
 * message box; whether the command can run follows a bindable flag.
 */
using DevExpress.Mvvm;
using System;
using System.Windows;
using System.Windows.Input;

namespace RentaVex.ViewModels
{
    public class ConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Built once when the type is initialized, and GetInstance returns this object; the public
        /// constructor still lets callers create separate instances.
        /// </summary>
        private static ConfigViewModel m_Instance = new ConfigViewModel();
        public ICommand ExpandCommand
        {
            get;
            private set;
        }
        public ConfigViewModel()
        {
            CanExecuteExpandCommand = true;
            ExpandCommand = new DelegateCommand(() =>
            {
                MessageBox.Show("Action: Save");
            }, () =>
            {
                return CanExecuteExpandCommand;
            });

        }
        public bool CanExecuteExpandCommand
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public static ConfigViewModel GetInstance()
        {
            return m_Instance;
        }
    }
}
