/*
 * Holds the client that a filter list works with and a FilterDataFilter created along with the
 * object. Setting Client raises PropertyChanged only when the reference actually changes.
 */
using NetLimiter.Service;
using NLClientApp.Core.DataFilters;
using NLClientApp.Core.ViewModels;
using System.ComponentModel;

namespace NLClientApp
{
	class FiltersVM : INotifyPropertyChanged
	{
		NLClientVM _client;
		public NLClientVM Client
		{
			get
			{
				return _client;
			}

			set
			{
				if (_client == value)
					return;
				_client = value;
				OnProprtyChanged("Client");
			}
		}

		public FilterDataFilter DataFilter { get; } = new FilterDataFilter();

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		void OnProprtyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
		#endregion INotifyPropertyChanged
	}
}
