/*
 * Presents a filter node in the activity tree by linking it to the filter view model it belongs
 * to. The constructor resolves that filter, first from the client's loaded filters and then by
 * asking the client. It subscribes to the filter's property changes and then locates a parent node
 * and optional zone. `_filter` is set before `InitParent`, which depends on it. `OnRemoved` drops
 * the filter subscription so the filter does not keep this view model alive.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NLClientApp.Core.MarkupExtensions;
using NetLimiter.Service;
using System.Collections.Generic;
using System.Linq;

namespace NLClientApp.Core.ViewModels
{
    public class NLFltNodeVM : NLNodeVM
    {
        FilterVM _filter;
        FilterVM _zone;
        /// <summary>
        /// Parent node found among the loader's nodes, either by the filter itself or, for zone
        /// composites, by its base container.
        /// </summary>
        NLNodeVM _parentNode;

        public NLNodeVM ParentNode => _parentNode;

        public FilterVM Zone => _zone;

        public new FilterNode Model { get => (FilterNode)_model; }

        public override object Icon => _filter?.Icon;

        public NLFltNodeVM(ActivityLoader item, FilterNode model)
            : base(item, model)
        {
            model.Updated += model_Updated;

            // Matches on `InternalId` against `Model.FilterId`. The client fetch runs only when no
            // loaded filter matches.
            _filter = Loader.Client.Filters.FirstOrDefault(x => x.Model.InternalId == Model.FilterId);
            if (_filter == null)
                _filter = item.Client.GetFilter(model.FilterId);

            if(_filter != null)
            {
                _filter.PropertyChanged += _filter_PropertyChanged;
            }

            InitParent();

            Init();
        }

        internal override void OnRemoved()
        {
            //in case if we have a filter we just want to unsubscribe from it
            //if we don't, the filter might not get disposed and will keep our nodevm in memmory
            if (_filter != null)
                _filter.PropertyChanged -= _filter_PropertyChanged;
        }

        /// <summary>
        /// Only Icon changes are relayed, and the same event args are re-raised, so listeners on
        /// this node see an Icon change.
        /// </summary>
        private void _filter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FilterVM.Icon))
            {
                OnPropertyChanged(e);
            }
        }



        #region Model Events

        private void model_Updated(object sender, FilterNodeEventArgs e)
        {
            OnUpdated(e.Flags);
        }

        #endregion

        public override string Name => _filter?.FullName;

        /// <summary>
        /// A composite filter yields a parent only when it has exactly two base filters: one zone
        /// and one BaseContainer. The parent is then the first loaded node matching the container,
        /// and the zone is recorded. Other composite shapes leave both null. A plain filter's
        /// parent is the first loaded node that matches the filter itself.
        /// </summary>
        protected void InitParent()
        {
            if(_filter != null)
            {
                if (_filter.IsCompositeFilter)
                {
                    if (_filter.BaseFilters.Count == 2)
                    {
                        var zoneFlt = _filter.BaseFilters.FirstOrDefault(x => x.IsZone);

                        if (zoneFlt != null)
                        {
                            var baseFlt = _filter.BaseFilters.FirstOrDefault(x => x.Type == FilterType.BaseContainer);

                            if (baseFlt != null)
                            {
                                _parentNode = Loader.Nodes.FirstOrDefault(x => x.HasFilter(baseFlt));
                                _zone = zoneFlt;
                            }
                        }
                    }
                }
                else
                {
                    _parentNode = Loader.Nodes.FirstOrDefault(x => x.HasFilter(_filter));
                }
            }
        }

        public override bool HasFilter(FilterVM flt)
        {
            // Reference comparison with the resolved filter view model.
            return _filter == flt;
        }

        public override FilterVM CreateNodeFilter()
        {
            return _filter;
        }

        /// <summary>
        /// Yields nothing when no filter was resolved, otherwise exactly the one filter.
        /// </summary>
        public override IEnumerable<FilterVM> NodeFilters
        {
            get
            {
                if (_filter == null)
                    yield break;

                yield return _filter;
            }
        }

        public FilterVM Filter => _filter;
        public object InfoNode => _filter;
        
    }
}
