/*
 * Wraps a filter function model for binding, giving it a localized display name and a lazily built
 * collection of value view models kept in step with the model's own value list. On the first read
 * of Values, the model's runtime type picks a branch. That branch wraps each stored value in a
 * matching value view model, or for ulong values uses them unwrapped, and subscribes to
 * CollectionChanged. Each handler replays the change onto the model: a reset clears the model
 * list, removed items are cut at their old index, and added items are unwrapped and inserted at
 * their new index. App id and user SID values also start an async name lookup through the filter's
 * client model, so for those types the filter and its Client must be set before Values is first
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using NetLimiter.Service;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Core.ViewModels
{
	public class FilterFunctionVM
	{
		private string _name;

		private NetLimiter.Service.FilterFunction _model;

		/// <summary>
		/// Built on the first read of Values and reused after that, so the handlers are attached
		/// only once. The items are copied from the model when built, so later edits made straight
		/// to the model list do not show here.
		/// </summary>
		private ObservableCollection<object> _values;

		private FilterVM _flt;

		public NetLimiter.Service.FilterFunction Model
		{
			get
			{
				return _model;
			}
		}

		public FilterFunctionVM(FilterVM flt, NetLimiter.Service.FilterFunction model)
		{
			if (model == null)
			{
				throw new ArgumentNullException(nameof(model));
			}

			_flt = flt;
			_model = model;
			// The localization key is the model's runtime type name plus "T" when IsMatch is true,
			// or "F" when it is false; for example, a matching FFTagEqual gives the key
			// "FFTagEqualT".
			string name = _model.GetType().Name.ToString() + (_model.IsMatch ? "T" : "F");
			_name = LangExtension.GetString(name);
		}

		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		public ObservableCollection<object> Values
		{
			get
			{
				if (_values == null)
				{
					// The type tests run in order and the first that matches wins, so a model that
					// passes several tests is handled by the earliest branch.
					if (_model is FFAppIdEqual)
					{
						var ff = _model as FFAppIdEqual;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValAppIdVM(x)));
						foreach (var vapp in _values.OfType<FilterValAppIdVM>())
							vapp.InitSidNameAsync(_flt.Client.Model);

						_values.CollectionChanged += (s, a) =>
						{
							// ObservableCollection raises Reset with no item lists when cleared,
							// so this test is the only path that empties the model list.
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							// Replace and Move events carry both old and new items, and removing
							// before inserting applies them correctly; for example, replacing
							// index 2 removes one model value at 2 and then inserts the new id at
							// 2.
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null)
							{
								// Entries added later get their names resolved the same way as the
								// initial ones.
								foreach (var vapp in a.NewItems.OfType<FilterValAppIdVM>())
									vapp.InitSidNameAsync(_flt.Client.Model);
								// Only FilterValAppIdVM items are carried into the model, each as
								// its Id.
								ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.OfType<FilterValAppIdVM>().Select(x => x.Id));
							}


						};
					}
					else if (_model is FFUserEqual)
					{
						var ff = _model as FFUserEqual;
						// Mirrors the app id branch but stores each entry's Sid.
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValUserSidVM(x)));
						foreach (var vapp in _values.OfType<FilterValUserSidVM>())
							vapp.InitSidNameAsync(_flt.Client.Model);

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null)
							{
								foreach (var vapp in a.NewItems.OfType<FilterValUserSidVM>())
									vapp.InitSidNameAsync(_flt.Client.Model);
								ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.OfType<FilterValUserSidVM>().Select(x => x.Sid));
							}
						};
					}
					else if (_model is FilterFunctionT<AppPathFilterValue>)
					{
						var ff = (FilterFunctionT<AppPathFilterValue>)_model;
						_values = new ObservableCollection<object>(
							ff.Values.Select(x => new FilterValPathVM(x.Path)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							// Cast throws InvalidCastException if an added item is not a
							// FilterValPathVM; the model receives each wrapper's Model.
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValPathVM>().Select(x => x.Model));
						};
					}
					else if (_model is FFNetworkIxEquals)
					{
						// Tested as FFNetworkIxEquals but read as a list of ushort network
						// indexes. Each wrapper gets this view model so that it can reach the
						// client's network list for its display name.
						var ff = _model as FilterFunctionT<ushort>;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValNetworkVM(this, x)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValNetworkVM>().Select(x => x.Model));
						};
					}
					else if (_model is FFTagEqual)
					{
						var ff = _model as FilterFunctionT<AppTagFilterValue>;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValTagVM(x.Tag)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValTagVM>().Select(x => x.Model));
						};
					}
					else if (_model is FilterFunctionT<PortRangeFilterValue>)
					{
						var ff = _model as FilterFunctionT<PortRangeFilterValue>;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValPortRangeVM(x)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValPortRangeVM>().Select(x => x.Model));
						};
					}
					else if (_model is FilterFunctionT<IPRangeFilterValue>)
					{
						var ff = _model as FilterFunctionT<IPRangeFilterValue>;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValIPRangeVM(x)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValIPRangeVM>().Select(x => x.Model));
						};
					}
					else if (_model is FilterFunctionT<ulong>)
					{
						// Values are kept as boxed ulongs without a wrapper, so added items must
						// be boxed ulong exactly for Cast<ulong> to unbox them.
						var ff = _model as FilterFunctionT<ulong>;
						_values = new ObservableCollection<object>(ff.Values.Cast<object>());

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<ulong>());
						};
					}
					else if (_model is FFProtocolEqual)
					{
						var ff = _model as FFProtocolEqual;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValProtoVM(x)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							// Protocol wrappers give back their Value rather than a Model
							// property.
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValProtoVM>().Select(x => x.Value));
						};
					}
					else if (_model is FFDomainNameEqual)
					{
						var ff = _model as FFDomainNameEqual;
						_values = new ObservableCollection<object>(ff.Values.Select(x => new FilterValDomainNameVM(x)));

						_values.CollectionChanged += (s, a) =>
						{
							if (a.Action == NotifyCollectionChangedAction.Reset) ff.Values.Clear();
							if (a.OldItems != null) ff.Values.RemoveRange(a.OldStartingIndex, a.OldItems.Count);
							if (a.NewItems != null) ff.Values.InsertRange(a.NewStartingIndex, a.NewItems.Cast<FilterValDomainNameVM>().Select(x => x.Model));
						};
					}
				}

				// Stays null when the model matches none of the branches.
				return _values;
			}
		}

		public Type ModelType
		{
			get { return _model.GetType(); }
		}

		public FilterVM Filter
		{
			get { return _flt; }
		}
	}
}
