// Stand-in for the service client API library (filters), written from its callers in 00*/src.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetLimiter.Service
{
    public enum FilterType
    {
        Throttle,
        Application,
        Zone,
        Composite,
        CompositeNone,
        AND,
        BaseContainer,
        Exception
    }

    public enum FilterPerType
    {
        None = 0,
        Connection = 1,
        Process = 2,
        Application = 3,
        PerConnection = Connection,
        PerProcess = Process,
        PerApp = Application
    }

    /// <summary>
    /// The list of filter functions of a filter.
    /// </summary>
    [Serializable]
    public class FilterFunCollection : List<FilterFunction>
    {
        public FilterFunCollection()
        {
        }

        public FilterFunCollection(IEnumerable<FilterFunction> items)
            : base(items)
        {
        }
    }

    /// <summary>
    /// A traffic filter: functions that match traffic plus the ids of base filters it builds on.
    /// Id and InternalId are given by the service when the filter is stored.
    /// </summary>
    [Serializable]
    public class Filter
    {
        public Filter(string name)
            : this(FilterType.Throttle, name)
        {
        }

        public Filter(FilterType type)
            : this(type, null)
        {
        }

        public Filter(FilterType type, string name)
        {
            Type = type;
            Name = name;
            Functions = new FilterFunCollection();
            BaseFilters = new List<string>();
        }

        public string Id { get; set; }

        /// <summary>0 while the filter is not stored in the service.</summary>
        public uint InternalId { get; set; }

        public string Name { get; set; }

        public FilterType Type { get; set; }

        public FilterPerType PerType { get; set; }

        public int Weight { get; set; }

        /// <summary>The weight rules of this filter get when their own weight is 0.</summary>
        public int EffectiveWeight { get; set; }

        public bool IsPredefined { get; set; }

        public FilterFunCollection Functions { get; set; }

        public List<string> BaseFilters { get; set; }

        /// <summary>
        /// True when the filter names applications only: every function is a matching
        /// application function (app id or path).
        /// </summary>
        public bool IsAppFilter()
        {
            if (Functions == null || Functions.Count == 0)
                return false;
            if (BaseFilters != null && BaseFilters.Count > 0)
                return false;
            return Functions.All(x => x.IsMatch && (x is FFAppIdEqual || x is FFPathEqual));
        }

        /// <summary>A deep copy: its own function list, function values and base filter ids.</summary>
        public Filter Clone()
        {
            var res = (Filter)MemberwiseClone();
            res.Functions = Functions == null ? null : new FilterFunCollection(Functions.Select(x => x.BinaryClone()));
            res.BaseFilters = BaseFilters == null ? null : new List<string>(BaseFilters);
            return res;
        }

        public override string ToString()
        {
            return Name;
        }

    }

    [Serializable]
    public class PackageFilter : Filter
    {
        public PackageFilter(string name)
            : base(FilterType.Application, name)
        {
        }
    }

    [Serializable]
    public class StorePackageFilter : PackageFilter
    {
        public StorePackageFilter(string name)
            : base(name)
        {
        }
    }

    [Serializable]
    public class SvcPackageFilter : PackageFilter
    {
        public SvcPackageFilter(string name)
            : base(name)
        {
        }
    }
}
