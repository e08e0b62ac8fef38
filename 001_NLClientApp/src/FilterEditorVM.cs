/*
 * Backs a filter editor: it picks the filter to work on, offers the filter types and per-types to
 * choose from, and lists the base filters a composite filter can still take. The constructor and
 * Reset both run InitFilterToEdit, which sets Filter; the Filter setter fills BaseFilters for
 * composite filters. Save passes the model of the worked-on filter to the client model, adding it
 * when no filter to edit was given and updating it otherwise. Changing Type can put a new filter
 * in place of the current one.
 */
using CoreLib;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace NLClientApp
{
	public class FilterEditorVM : INotifyPropertyChanged
	{

		#region Attributes

		private NLClientVM _client;
		private FilterVM _filterToEdit, _filterToCreate;
		private FilterVM _filter;
		private ObservableCollection<FilterVM> _baseFilters;

		#endregion Attributes

		#region Properties

		/// <summary>
		/// Built once per editor from every FilterType value; InitFilterToEdit removes
		/// CompositeNone from it when the filter being edited is a base filter.
		/// </summary>
		private List<FilterType> _filterTypeList = Enum.GetValues(typeof(FilterType)).Cast<FilterType>().ToList();
		public List<FilterType> FilterTypeList
		{
			get
			{
				return _filterTypeList;
			}
		}
		public FilterVM Filter
		{
			get
			{
				return _filter;
			}

			set
			{
				_filter = value;
				// For a composite filter, this offers the client's base filters except the filter
				// itself (matched by Model.Id) and those it already holds, sorted by name; for any
				// other filter, BaseFilters keeps its last value.
				if (_filter.IsCompositeFilter)
				{
					BaseFilters = new ObservableCollection<FilterVM>(
						_client.Filters
							.Where(x => x.IsBaseFilter && x.Model.Id != _filter.Model.Id)
							.Where(x => _filter.BaseFilters == null || !_filter.BaseFilters.Contains(x))
							.OrderBy(x => x.Name)
							);
				}

				OnPropertyChanged("Filter");
				OnPropertyChanged("Type");
			}
		}

		public ObservableCollection<FilterVM> BaseFilters
		{
			get
			{
				return _baseFilters;
			}

			set
			{
				_baseFilters = value;
				OnPropertyChanged("BaseFilters");
			}
		}

		public bool IsEditMode
		{
			get
			{
				return _filterToEdit != null;
			}
		}

		public bool IsAddNewMode
		{
			get
			{
				return _filterToEdit == null;
			}
		}

		public bool IsTypeListEnabled
		{
			get
			{
				// The type list is locked only when editing a filter whose type is CompositeNone.
				return IsAddNewMode || _filter.Type != FilterType.CompositeNone;
			}
		}

		public bool HasPerType
		{
			get
			{
				return true;
			}
		}

		private List<FilterPerType> _perTypes;
		public List<FilterPerType> PerTypes
		{
			get
			{
				if (_perTypes == null)
					_perTypes = Enum.GetValues(typeof(FilterPerType)).Cast<FilterPerType>().Distinct().ToList();
				return _perTypes;
			}
		}

		#endregion Properties

		#region Constructor

		public FilterEditorVM(NLClientVM client, FilterVM fltToEdit, FilterVM fltToCreate = null)
		{
			if (client == null)
				throw new ArgumentException("Service can't be null");
			_client = client;

			_filterToCreate = fltToCreate;

			InitFilterToEdit(fltToEdit);
		}

		private void InitFilterToEdit(FilterVM flt)
		{
			_filterToEdit = flt;
			// The order is a filter to edit, then a filter to create, then a fresh filter named
			// "New Filter"; in the first two cases the editor works on the result of Clone().
			if (flt != null)
			{
				Filter = _filterToEdit.Clone();
				if (Filter.IsBaseFilter)
					_filterTypeList.Remove(FilterType.CompositeNone);
			}
			else if (_filterToCreate != null)
			{
				Filter = _filterToCreate.Clone();
			}
			else
			{
				Filter = FilterVM.Create(_client, new Filter("New Filter"));
			}

		}


		#endregion Constructor

		#region Methods

		public void Save()
		{
			if (_filterToEdit == null)
			{
				_client.Model.AddFilter(_filter.Model);

			}
			else
			{
				_client.Model.UpdateFilter(_filter.Model);
			}
		}


		#endregion Methods



		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Reset()
		{
			InitFilterToEdit(_filterToEdit);

		}

		public FilterType Type
		{
			get
			{
				return _filter.Type;
			}

			set
			{
				if (_filter.Type != value)
				{
					try
					{
						_filter.Type = value;
						// The setter rebuilds the base-filter list for a filter turned composite.
						Filter = _filter;
					}
					catch (Exception)
					{
						// If the current filter rejects the new type, a new filter of that type is
						// built that keeps only the old name.
						Filter = FilterVM.Create(_client, new Filter(value, _filter.Name));
					}

				}

				OnPropertyChanged("IsTypeListEnabled");
			}
		}

		#endregion INotifyPropertyChanged
	}
}
