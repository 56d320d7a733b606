// Stand-in for the DevExpress WPF grid (not served by any registry): a GridControl shows its ItemsSource through
// a TableView (a WPF DataGrid with the declared columns: editable cells, multi-row selection) or a CardView (one
// card per row made from CardTemplate, its DataContext a CardData whose Row is the item). Row handles are list indexes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A WPF DataGrid and an ItemsControl imitate the DevExpress grid's table and card views,
    /// without its sorting, grouping, filtering or summaries; event arguments and hit info carry
    /// only the members shown.
    /// </summary>
    public enum MultiSelectMode { None, MultipleRow }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class GridSelectionChangedEventArgs : EventArgs
    {
    }

    public class GridRowInfo
    {
        public GridRowInfo(int rowHandle, object row) { RowHandle = rowHandle; Row = row; }
        public int RowHandle { get; }
        public object Row { get; }
    }

    /// <summary>RowHandle: the row under the point, -1 when none.</summary>
    public class TableViewHitInfo
    {
        public TableViewHitInfo(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }

    public class CardData
    {
        public CardData(object row) { Row = row; }
        public object Row { get; }
    }

    public class GridColumn : Freezable
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(GridColumn));

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public string FieldName { get; set; }

        bool readOnly;
        DataGridColumn column;

        public bool ReadOnly
        {
            get => readOnly;
            set { readOnly = value; if (column != null) column.IsReadOnly = value; }
        }

        internal DataGridColumn CreateColumn()
        {
            // Every column is a text column, whereas DevExpress picks an editor from the field's
            // type, such as a check box for a bool.
            column = new DataGridTextColumn
            {
                Binding = new Binding(FieldName),
                IsReadOnly = ReadOnly,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            };
            BindingOperations.SetBinding(column, DataGridColumn.HeaderProperty, new Binding("Header") { Source = this, TargetNullValue = FieldName });
            return column;
        }

        protected override Freezable CreateInstanceCore() => new GridColumn();
    }

    [ContentProperty("Columns")]
    public class GridControl : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).View?.OnGridChanged()));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnSelectedItemsChanged(e)));
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(DataViewBase), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnViewChanged(e)));
        static readonly DependencyPropertyKey ColumnsPropertyKey = DependencyProperty.RegisterReadOnly("Columns", typeof(FreezableCollection<GridColumn>), typeof(GridControl), null);

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        /// <summary>The selected rows; when bound to a collection, that collection follows the selection and leads it.</summary>
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public DataViewBase View { get => (DataViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public FreezableCollection<GridColumn> Columns => (FreezableCollection<GridColumn>)GetValue(ColumnsPropertyKey.DependencyProperty);

        MultiSelectMode selectionMode;
        bool takingSelection;

        public MultiSelectMode SelectionMode { get => selectionMode; set { selectionMode = value; View?.ApplySettings(); } }

        /// <summary>Raised when the user selects rows.</summary>
        public event GridSelectionChangedEventHandler SelectionChanged;

        public GridControl()
        {
            SetValue(ColumnsPropertyKey, new FreezableCollection<GridColumn>());
            ((INotifyCollectionChanged)Columns).CollectionChanged += (s, e) => View?.ApplySettings();
            SelectedItems = new ObservableCollection<object>();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (View == null) View = new TableView();
        }

        public void SelectItem(int rowHandle)
        {
            object row = ItemsSource is IList list && rowHandle >= 0 && rowHandle < list.Count ? list[rowHandle] : null;
            if (row != null && SelectedItems != null && !SelectedItems.Contains(row)) SelectedItems.Add(row);
        }

        public void UnselectAll() { SelectedItems?.Clear(); }

        // The view shows changes of SelectedItems once they are all made: nothing to do here.
        public void BeginSelection() { }
        public void EndSelection() { }

        /// <summary>
        /// Returns the handle unchanged; in DevExpress, handles and list indexes differ once rows
        /// are sorted or grouped, and group rows have negative handles.
        /// </summary>
        public int GetListIndexByRowHandle(int rowHandle) => rowHandle;

        internal int IndexOf(object row) => ItemsSource is IList list ? list.IndexOf(row) : -1;

        internal IList<GridRowInfo> SelectedRows()
        {
            var rows = new List<GridRowInfo>();
            if (SelectedItems != null)
                foreach (object o in SelectedItems)
                {
                    int i = IndexOf(o);
                    if (i >= 0) rows.Add(new GridRowInfo(i, o));
                }
            rows.Sort((a, b) => a.RowHandle.CompareTo(b.RowHandle));
            return rows;
        }

        internal void TakeSelection(IList<object> rows)
        {
            takingSelection = true;
            try
            {
                IList list = SelectedItems;
                if (list != null)
                {
                    list.Clear();
                    foreach (object o in rows) list.Add(o);
                }
            }
            finally { takingSelection = false; }
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }

        void OnSelectedItemsChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged o) o.CollectionChanged -= OnSelectedItemsCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged n) n.CollectionChanged += OnSelectedItemsCollectionChanged;
            View?.ShowSelection();
        }

        void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!takingSelection) View?.ShowSelection();
        }

        void OnViewChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is DataViewBase old) old.Grid = null;
            var view = e.NewValue as DataViewBase;
            Content = view;
            if (view != null) view.Grid = this;
        }
    }

    public abstract class DataViewBase : ContentControl
    {
        GridControl grid;

        public GridControl Grid { get => grid; internal set { grid = value; OnGridChanged(); } }

        internal virtual void OnGridChanged() { }
        internal virtual void ApplySettings() { }
        internal virtual void ShowSelection() { }
    }

    public class TableView : DataViewBase
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register("FocusedRowHandle", typeof(int), typeof(TableView),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TableView)d).FocusRow()));

        /// <summary>The row with the current cell, -1 when none.</summary>
        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }

        /// <summary>
        /// Header clicks do not sort, where DevExpress's TableView sorts on them by default.
        /// </summary>
        readonly DataGrid dataGrid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            SelectionUnit = DataGridSelectionUnit.FullRow,
        };
        readonly Rows rows;
        bool showingSelection, showPending, focusing;

        public TableView()
        {
            rows = new Rows(Dispatcher);
            dataGrid.ItemsSource = rows;
            Content = dataGrid;
            dataGrid.SelectionChanged += OnDataGridSelectionChanged;
            dataGrid.CurrentCellChanged += (s, e) =>
            {
                if (!focusing) SetCurrentValue(FocusedRowHandleProperty, dataGrid.CurrentItem == null ? -1 : dataGrid.Items.IndexOf(dataGrid.CurrentItem));
            };
            // An edit is committed when the focus leaves the table (for instance to a button of the view).
            dataGrid.LostKeyboardFocus += (s, e) =>
            {
                if (!(e.NewFocus is Visual v && dataGrid.IsAncestorOf(v))) dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            };
        }

        public IList<GridRowInfo> GetSelectedRows() => Grid == null ? new List<GridRowInfo>() : Grid.SelectedRows();

        public TableViewHitInfo CalcHitInfo(Point point)
        {
            DependencyObject hit = VisualTreeHelper.HitTest(this, point)?.VisualHit;
            while (hit != null && hit != this && !(hit is DataGridRow)) hit = VisualTreeHelper.GetParent(hit);
            return new TableViewHitInfo(hit is DataGridRow row ? row.GetIndex() : -1);
        }

        internal override void OnGridChanged()
        {
            if (Grid == null) return;
            rows.SetSource(Grid.ItemsSource as IList);
            ApplySettings();
            ShowSelection();
        }

        internal override void ApplySettings()
        {
            if (Grid == null) return;
            dataGrid.SelectionMode = Grid.SelectionMode == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
            dataGrid.Columns.Clear();
            foreach (GridColumn c in Grid.Columns) dataGrid.Columns.Add(c.CreateColumn());
        }

        void FocusRow()
        {
            int h = FocusedRowHandle;
            object row = h >= 0 && h < dataGrid.Items.Count ? dataGrid.Items[h] : null;
            focusing = true;
            try { dataGrid.SetCurrentValue(DataGrid.CurrentItemProperty, row); }
            finally { focusing = false; }
            if (row != null) dataGrid.ScrollIntoView(row);
        }

        void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != dataGrid) return;
            e.Handled = true;
            if (!showingSelection) Grid?.TakeSelection(dataGrid.SelectedItems.Cast<object>().ToList());
        }

        // The grid's SelectedItems changed in code: show it once the changes of the moment are done.
        internal override void ShowSelection()
        {
            if (showPending) return;
            showPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                showPending = false;
                IList wanted = Grid?.SelectedItems;
                if (wanted == null) return;
                var shown = new HashSet<object>(dataGrid.SelectedItems.Cast<object>());
                if (shown.Count == wanted.Count && wanted.Cast<object>().All(shown.Contains)) return;
                showingSelection = true;
                try
                {
                    if (dataGrid.SelectionMode == DataGridSelectionMode.Single)
                        dataGrid.SelectedItem = wanted.Count > 0 ? wanted[wanted.Count - 1] : null;
                    else
                    {
                        dataGrid.UnselectAll();
                        foreach (object o in wanted)
                            if (dataGrid.Items.Contains(o)) dataGrid.SelectedItems.Add(o);
                    }
                }
                finally { showingSelection = false; }
            }));
        }
    }

    /// <summary>The DataGrid's rows: the grid's list, followed, except an item replaced by itself (a changed item): its row stays.</summary>
    sealed class Rows : ObservableCollection<object>
    {
        readonly Dispatcher dispatcher;
        IList source;

        public Rows(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

        public void SetSource(IList list)
        {
            if (source is INotifyCollectionChanged old) old.CollectionChanged -= OnSourceChanged;
            source = list;
            if (source is INotifyCollectionChanged n) n.CollectionChanged += OnSourceChanged;
            Reload();
        }

        void Reload()
        {
            Items.Clear();
            if (source != null) foreach (object o in source) Items.Add(o);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!dispatcher.CheckAccess()) dispatcher.BeginInvoke(new Action(Reload));
            else if (e.Action == NotifyCollectionChangedAction.Replace && e.NewItems[0] == e.OldItems[0]) return;
            else if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1 && e.NewStartingIndex >= 0) Insert(e.NewStartingIndex, e.NewItems[0]);
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1 && e.OldStartingIndex >= 0) RemoveAt(e.OldStartingIndex);
            else Reload();
        }
    }

    public class CardView : DataViewBase
    {
        public static readonly DependencyProperty MaxCardCountInRowProperty = DependencyProperty.Register("MaxCardCountInRow", typeof(int), typeof(CardView),
            new PropertyMetadata(0, null, (d, v) => Math.Max(0, (int)v)));

        /// <summary>Cards per row (0: as many rows as columns).</summary>
        public int MaxCardCountInRow { get => (int)GetValue(MaxCardCountInRowProperty); set => SetValue(MaxCardCountInRowProperty, value); }
        public DataTemplate CardTemplate { get; set; }

        readonly Cards cards;

        public CardView()
        {
            var panel = new FrameworkElementFactory(typeof(UniformGrid));
            panel.SetBinding(UniformGrid.ColumnsProperty, new Binding("MaxCardCountInRow") { Source = this });
            panel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
            cards = new Cards(this) { ItemsPanel = new ItemsPanelTemplate(panel) };
            Content = new ScrollViewer { Content = cards, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        internal override void OnGridChanged()
        {
            cards.ItemsSource = Grid?.ItemsSource as IEnumerable;
        }

        sealed class Cards : ItemsControl
        {
            readonly CardView view;

            public Cards(CardView view) { this.view = view; }

            protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
            {
                base.PrepareContainerForItemOverride(element, item);
                var card = new CardData(item);
                var presenter = (ContentPresenter)element;
                presenter.DataContext = card;
                presenter.Content = card;
                presenter.ContentTemplate = view.CardTemplate;
                presenter.Margin = new Thickness(4);
            }
        }
    }
}
