/*
 * Declares the contract for tree nodes that can be tied to filters, a generic variant that exposes
 * a typed Filter, and event arguments that pair a filter view model with the service's update
 * arguments.
 */
using System;
using System.Collections.Generic;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// Basic filter node
    /// </summary>
    public interface INodeWithFilter
    {        
        NLClientVM Client { get; }

        /// <summary>
        /// FilterVM matches only itself, while an app node asks the filter whether it targets that
        /// node's app.
        /// </summary>
        bool HasFilter(FilterVM flt);

        IEnumerable<FilterVM> NodeFilters { get; }

        /// <summary>
        /// FilterVM returns itself; an app node asks the client for a new app filter.
        /// </summary>
        FilterVM CreateNodeFilter();        
    }


    public class FilterVMUpdatedEventArgs : EventArgs
    {
        public FilterVM Filter
        {
            get;
            private set;
        }

        public FilterUpdateEventArgs Args
        {
            get;
            private set;
        }

        public FilterVMUpdatedEventArgs(FilterVM filter, FilterUpdateEventArgs args)
        {
            Filter = filter;
            Args = args;
        }
    }


    /// <summary>
    /// Node with filter
    /// </summary>
    public interface INodeWithFilter<T> : INodeWithFilter where T : FilterVM
    {
        T Filter { get; }
    }    
}
