// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. Sorts a ListView by the GridView column whose header is clicked.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Locktime.Wpf
{
    public class ListViewSorting
    {
        readonly ListView _listView;
        GridViewColumn _column;
        ListSortDirection _direction;

        public ListViewSorting(ListView listView)
            : this(listView, -1, 0)
        {
        }

        /// <summary>
        /// Sorts at once by the column at the given index of the list's GridView: a direction above
        /// zero sorts ascending, below zero descending, zero leaves the list unsorted.
        /// </summary>
        public ListViewSorting(ListView listView, int column, int direction)
        {
            if (listView == null)
                throw new ArgumentNullException(nameof(listView));
            _listView = listView;
            _listView.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnHeaderClick));

            var gridView = _listView.View as GridView;
            if (gridView != null && direction != 0 && column >= 0 && column < gridView.Columns.Count)
            {
                Sort(gridView.Columns[column], direction > 0 ? ListSortDirection.Ascending : ListSortDirection.Descending);
            }
        }

        /// <summary>
        /// A click on a new column sorts ascending by it; another click on the same column turns
        /// the direction round.
        /// </summary>
        void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Column == null || header.Role == GridViewColumnHeaderRole.Padding)
                return;

            var direction = ListSortDirection.Ascending;
            if (header.Column == _column && _direction == ListSortDirection.Ascending)
                direction = ListSortDirection.Descending;

            Sort(header.Column, direction);
        }

        /// <summary>
        /// The sort key is the path of the column's DisplayMemberBinding; a column without one is
        /// not sortable and the click is ignored.
        /// </summary>
        void Sort(GridViewColumn column, ListSortDirection direction)
        {
            var binding = column.DisplayMemberBinding as Binding;
            var path = binding?.Path?.Path;
            if (string.IsNullOrEmpty(path))
                return;

            _column = column;
            _direction = direction;

            var items = _listView.Items;
            using (items.DeferRefresh())
            {
                items.SortDescriptions.Clear();
                items.SortDescriptions.Add(new SortDescription(path, direction));
            }
        }
    }
}
