/*
 * Gathers the choices a filter-function editor shows: every function kind in matching and
 * non-matching form, and the values those functions take, such as application paths, tags,
 * networks, protocol numbers and user accounts. Paths and tags are read from the client's apps in
 * the constructor, while protocols and users are built on first read and then kept. A function
 * passed in for editing takes the place of its matching default entry, so SelectedFn is an item of
 * Functions.
 */
using CoreLib;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NLClientApp
{
	public class FilterFunctionEditorVM : ViewModel
	{
		#region Attributrs

		/// <summary>
		/// Set in the constructor without raising a notification; when it is not null, it is the
		/// same object as one item of Functions.
		/// </summary>
		private FilterFunctionVM _selectedFn;

		private FilterVM _flt;
		private List<FilterValProtoVM> _protos;
		private List<FilterValUserSidVM> _users;
		private List<FilterFunctionVM> _functions = new List<FilterFunctionVM>();
		private List<FilterValPathVM> _paths = new List<FilterValPathVM>();
		private List<FilterValTagVM> _tags = new List<FilterValTagVM>();
		private bool _isValueEditMode;

		#endregion Attributrs

		#region Properties 

		public FilterFunctionVM SelectedFn
		{
			get
			{
				return _selectedFn;
			}

			set
			{
				// Raised so the value editor lists follow the function picked in the editor.
				SetProperty(ref _selectedFn, value);
			}
		}


		public List<FilterFunctionVM> Functions
		{
			get
			{
				return _functions;
			}
		}

		public List<FilterValPathVM> Paths
		{
			get
			{
				return _paths;
			}
		}

		public List<FilterValTagVM> Tags
		{
			get
			{
				return _tags;
			}
		}

		public ObservableCollection<NetworkVM> Networks
		{
			get
			{
				// Returns null when the filter has no client, so a view bound here gets no network
				// list.
				if (_flt.Client != null)
					return _flt.Client.Networks;
				else
					return null;
			}
		}

		public IEnumerable<FilterValProtoVM> Protocols
		{
			get
			{
				if (_protos == null)
					_protos = Enumerable.Range(0, 0x100).Select(x => new FilterValProtoVM((ushort)x)).ToList();

				return _protos;
			}
		}

		public IEnumerable<FilterValUserSidVM> Users
		{
			get
			{
				if (_users == null)
				{
					// Asks the client model for its users once; later reads return the same list.
					_users = _flt.Client.Model.GetUserList().Select(x => new FilterValUserSidVM(x.Sid)
					{
						Name = x.Name
					}).ToList();
				}
				return _users;
			}
		}
		public bool IsValueEditMode
		{
			get
			{
				return _isValueEditMode;
			}

			set
			{
				SetProperty(ref _isValueEditMode, value);
			}
		}
		#endregion Properties

		#region Constructor 

		public FilterFunctionEditorVM(FilterVM flt, FilterFunctionVM selectedFn)
		{
			_flt = flt;

			if (flt != null && flt.Client != null)
			{
				// Adds one path per app, in app order; duplicate paths are kept.
				_paths.AddRange(flt.Client.Apps.Select(x => new FilterValPathVM(x.FilePath)));

				foreach (AppVM a in flt.Client.Apps)
				{
					// Apps without tags are skipped; each distinct tag string is added once,
					// checked with a linear Find, so the work grows with the number of tags times
					// the number of apps.
					if (a.Tags == null)
						continue;
					foreach (string t in a.Tags)
					{
						if (_tags.Find(x => x.Model.Tag == t) == null)
						{
							_tags.Add(new FilterValTagVM(new AppTagFilterValue(t)));
						}
					}

				}
				// Replaces the list with a new one ordered by tag text.
				_tags = _tags.OrderBy(x => x.Model.Tag).ToList();


			}


			// Adds 16 function kinds, each twice (with IsMatch true and with IsMatch false), for
			// 32 entries before any replacement.
			_functions.Add(new FilterFunctionVM(flt, new FFAppIdEqual() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFAppIdEqual() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFPathEqual() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFPathEqual() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFPathContains() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFPathContains() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFDomainNameEqual() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFDomainNameEqual() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsInternetTraffic() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsInternetTraffic() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsLocalNetworkTraffic() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsLocalNetworkTraffic() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsLoopbackTraffic() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsLoopbackTraffic() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsForwardTraffic() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFIsForwardTraffic() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFNetworkIxEquals() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFNetworkIxEquals() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFLocalPortInRange() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFLocalPortInRange() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFRemotePortInRange() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFRemotePortInRange() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFLocalAddressInRange() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFLocalAddressInRange() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFRemoteAddressInRange() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFRemoteAddressInRange() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFProtocolEqual() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFProtocolEqual() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFUserEqual() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFUserEqual() { IsMatch = false }));
			_functions.Add(new FilterFunctionVM(flt, new FFTagEqual() { IsMatch = true }));
			_functions.Add(new FilterFunctionVM(flt, new FFTagEqual() { IsMatch = false }));


			if (selectedFn != null)
			{
				// The passed function is rebuilt around a BinaryClone of its model. The default
				// entry with the same model type and IsMatch is then removed and this one added,
				// so the list keeps one entry per pair. For example, an FFPathEqual with IsMatch
				// false takes the place of the default non-matching FFPathEqual.
				selectedFn = new FilterFunctionVM(flt, selectedFn.Model.BinaryClone());
				_functions.RemoveAll(x => x.Model.GetType() == selectedFn.Model.GetType() && x.Model.IsMatch == selectedFn.Model.IsMatch);
				_functions.Add(selectedFn);
			}


			_selectedFn = selectedFn;

			// Sorting by Name comes after the replacement so the edited function also ends up in
			// order.
			_functions.Sort((x1, x2) => x1.Name.CompareTo(x2.Name));


		}



		#endregion Constructor 
	}
}
