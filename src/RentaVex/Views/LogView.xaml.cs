/*
 * Turns the three level check boxes into the list of levels the log view model filters by.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RentaVex.ViewModels;
using ZENRORIX.Enums;

namespace RentaVex.Views
{
    public partial class LogView : UserControl
    {
        public LogView()
        {
            InitializeComponent();
        }

        private void Level_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as LogViewModel;
            if (vm == null) return;
            // Built anew per click, so no checked box yields an empty list; a null IsChecked
            // counts as unchecked.
            var levels = new List<object>();
            if (info.IsChecked == true) levels.Add(LoggerLevelEnum.Info);
            if (warn.IsChecked == true) levels.Add(LoggerLevelEnum.Warnning);
            if (error.IsChecked == true) levels.Add(LoggerLevelEnum.Error);
            vm.LogLevelFilters = levels;
        }
    }
}
