/*
 * Holds the rule list shown for one client. Assigning Client points Rules at that client's own
 * Rules collection, or sets it to null when the client is cleared, and SelectedRule tracks the
 * current pick. SetProperty raises change notifications for Rules and SelectedRule, while Client
 * raises its own notification by name.
 */
using NLClientApp.Core;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using System.Collections.ObjectModel;

namespace NLClientApp
{
    public class RuleListVM : ViewModel
    {
        private NLClientVM _client;
        public NLClientVM Client
        {
            get { return _client; }
            set 
            {
                if (_client == value)
                    return;

                _client = value;

                if (_client != null)
                    Rules = _client.Rules;
                else
                    Rules = null;

                OnPropertyChanged("Client");
            }
        }

        /// <summary>
        /// Starts as an empty collection so bindings have a list before any Client is set.
        /// Assigning a client replaces it with that client's collection by reference.
        /// </summary>
        private ObservableCollection<RuleVM> _rules = new ObservableCollection<RuleVM>();      
        public RuleDataFilter DataFilter { get; protected set; } = new RuleDataFilter();

        public RuleListVM()
        {
        }
 
        public ObservableCollection<RuleVM> Rules
        {
            get { return _rules; }
            set { SetProperty(ref _rules, value, () => Rules); }
        }

        private RuleVM _selectedRule;
        public RuleVM SelectedRule
        {
            get { return _selectedRule; }
            set { SetProperty(ref _selectedRule, value, () => SelectedRule); }
        }
    }
}
