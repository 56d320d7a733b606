/*
 * Code-behind for the list view that holds a DevExpress grid. Each grid selection change is copied
 * into a field buffer and written back to the grid. Losing table focus moves logical focus to the
 * apply button, and the button calls the inherited onclosed with this view and true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RentaVex.ViewModels;
using System.Collections;

using Grid = System.Windows.Controls.Grid;
using Point = System.Windows.Point;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Charts;
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Controls.Primitives;

namespace RentaVex.Views {
    /// <summary>
    /// ListView.xaml 的交互逻辑
    /// </summary>
    public partial class ListView : RentaVex.DXUserControl {
        /// <summary>
        /// Scratch buffer for the selection handler, cleared on each use.
        /// </summary>
        private System.Collections.Generic.List<object> list = new System.Collections.Generic.List<object>();

        public ListView() {
            InitializeComponent();
        }

        private void CopyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
        }
        private void CopyCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Keeps the copy command enabled at all times.
            e.CanExecute = true;
        }
        private void TableView_GotFocus(object sender, RoutedEventArgs e) {
        }

        private void TableView_LostFocus(object sender, RoutedEventArgs e) {
            // Makes applyBtn the logical focused element within its own focus scope.
            System.Windows.Input.FocusManager.SetFocusedElement(applyBtn, applyBtn);
        }

        private void GridControl_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e) {
            // The selection is copied out first because listV is cleared next. The same items are
            // then added back in their original order.
            IList listV = (sender as GridControl).SelectedItems;
            list.Clear();
            foreach (object item in listV) {
                list.Add(item);
            }
            listV.Clear();
            foreach (object item in list) {
                listV.Add(item);
            }
        }

        private void gridRoot_KeyDown(object sender, KeyEventArgs e) {
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e) {
            onclosed(this, true);
        }

        private void pcontrol_KeyDown(object sender, KeyEventArgs e) {
        }
    }
}
