/*
 * Keeps a newest-first list of connection lookup items, fed by the main window's selected
 * connection node and by the SearchString property. AddItem skips an item equal to one already
 * listed and selects the existing one instead. Removing, clearing and disposing cancel the pending
 * lookups, and Dispose also unsubscribes from MainVM.Current.
 */
using Locktime.Wpf;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace NLClientApp.Modules.CnnInfo
{
    public class CnnInfoVM : ViewModel, IDisposable
    {              
        public RelayCommand RemoveItemCommand { get; }
        public RelayCommand ClearCommand { get; }

        public ObservableCollection<CnnInfoItemVM> Items { get; } = new ObservableCollection<CnnInfoItemVM>();

        private CnnInfoItemVM _selectedItem;
        public CnnInfoItemVM SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (SetProperty(ref _searchString, value))
                {                    
                    // Every change of value adds an item at once. Add ignores empty or whitespace
                    // text, and text that parses as an IP address becomes an address lookup;
                    // anything else is treated as a domain.
                    Add(SearchString);                    
                }
            }
        }

        public CnnInfoVM()
        {            
            MainVM.Current.SelectedNodeChanged += OnSelectedNodeChanged;
            // Run once here so a connection that is already selected appears as soon as the view
            // model is created.
            OnSelectedNodeChanged();
            
            RemoveItemCommand = new RelayCommand(OnRemoveItemCommand);
            ClearCommand = new RelayCommand(OnClearCommand);
        }

        private void OnClearCommand(object obj)
        {
            Cancel();
            Items.Clear();
        }

        private void OnRemoveItemCommand(object obj)
        {
            if(obj is CnnInfoItemVM item)
            {
                RemoveItem(item);
            }
        }

        public void RemoveItem(CnnInfoItemVM item)
        {
            // The index is kept only if the removed item was selected. Selection then moves to the
            // item now at that index, or to the last one: with three items and index 2 removed,
            // the count drops to 2 and index becomes 1.
            int index = SelectedItem == item ? Items.IndexOf(item) : -1;

            item.Cancel();
            Items.Remove(item);

            if (index > -1 && Items.Count> 0)
            {
                if(index >= Items.Count)
                {
                    index = Items.Count - 1;
                }

                SelectedItem = Items[index];
            }
        }

        private void OnSelectedNodeChanged(object sender, EventArgs e)
        {
            OnSelectedNodeChanged();
        }

        private void OnSelectedNodeChanged()
        {
            if(MainVM.Current.SelectedNode is NLCnnNodeVM cnn)
            {
                Add(cnn);
            }
        }

        public void Add(NLCnnNodeVM cnn)
        {
            CnnInfoItemVM vm = new CnnInfoItemVM(cnn);
            AddItem(vm);
        }

        public void Add(IPAddress addr)
        {
            CnnInfoItemVM vm = new CnnInfoItemVM(addr);
            AddItem(vm);
        }

        public void Add(string addr, string domainName)
        {
            CnnInfoItemVM vm = new CnnInfoItemVM(addr, domainName);
            AddItem(vm);
        }

        public CnnInfoItemVM Add(string str)
        {
            CnnInfoItemVM vm = null;

            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            if (IPAddress.TryParse(str, out IPAddress addr))
            {
                AddItem(vm = new CnnInfoItemVM(addr));
            }
            else
            {
                AddItem(vm = new CnnInfoItemVM(str));
            }

            return vm;
        }

        /// <summary>
        /// Returns false when an equal item already exists, in which case the new item is dropped.
        /// </summary>
        private bool AddItem(CnnInfoItemVM item)
        {
            CnnInfoItemVM existingItem = Items.FirstOrDefault(x => x.Equals(item));

            if(existingItem != null)
            {
                SelectedItem = existingItem;

                return false;
            }
            else
            {
                // Inserting at 0 keeps the newest item at the top of the list.
                Items.Insert(0, item);
                SelectedItem = item;

                return true;
            }
        }

        public void Cancel()
        {
            foreach (var item in Items)
            {
                item.Cancel();
            }            
        }

        public void Dispose()
        {
            // Errors from cancelling are swallowed so that the event handler is still removed.
            try
            {
                Cancel();
            }
            catch { }

            MainVM.Current.SelectedNodeChanged -= OnSelectedNodeChanged;
        }
    }
}
