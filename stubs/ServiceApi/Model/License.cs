// Stand-in for the service client API library (licence and access rights), written from its
// callers in 00*/src. The licence stays in force: it is not registered, it has expired and it
// supports no feature; nothing here can change that.
using System;
using System.Collections.Generic;

namespace NetLimiter.Service
{
    public enum ProductFeatures
    {
        Filters,
        Firewall,
        TrafficStatistics,
        Statistics,
        Quotas,
        Scheduler,
        RemoteAdmin
    }

    /// <summary>
    /// The features a licence covers.
    /// </summary>
    public sealed class ProductFeatureSet
    {
        private readonly HashSet<ProductFeatures> _features;

        internal ProductFeatureSet(IEnumerable<ProductFeatures> features)
        {
            _features = new HashSet<ProductFeatures>(features);
        }

        public bool IsSupported(ProductFeatures feature)
        {
            return _features.Contains(feature);
        }
    }

    /// <summary>
    /// The service's licence: an unregistered copy whose evaluation has ended, so it covers no
    /// feature.
    /// </summary>
    public sealed class NLLicense
    {
        private readonly ProductFeatureSet _features = new ProductFeatureSet(new ProductFeatures[0]);

        internal NLLicense()
        {
        }

        public ProductFeatureSet SupporetedFeatures
        {
            get { return _features; }
        }

        public bool IsRegistered
        {
            get { return false; }
        }

        public bool IsTestingVersion
        {
            get { return false; }
        }

        public bool IsExpired
        {
            get { return true; }
        }

        public bool IsCancelled
        {
            get { return false; }
        }

        public bool IsRecurring
        {
            get { return false; }
        }

        public bool IsExtendedExpired
        {
            get { return true; }
        }

        /// <summary>UTC; no licence period was ever granted, so it is the earliest date.</summary>
        public DateTime Expiration
        {
            get { return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc); }
        }

        public int DaysLeft
        {
            get { return 0; }
        }

        public int ExtendedDaysLeft
        {
            get { return 0; }
        }

        public int Quantity
        {
            get { return 0; }
        }

        public string RegName
        {
            get { return null; }
        }

        public string PlanId
        {
            get { return null; }
        }

        public string LicenseType
        {
            get { return null; }
        }
    }
}

namespace NetLimiter.Service.Security
{
    [Flags]
    public enum Rights
    {
        None = 0,
        Connect = 1,
        Control = 2,
        Admin = 4
    }

    /// <summary>
    /// One row of the service's access table: a user or group and the rights it has.
    /// </summary>
    [Serializable]
    public class AccessTableRow
    {
        /// <summary>The account name ("DOMAIN\name").</summary>
        public string Name { get; set; }

        public Rights Rights { get; set; }
    }
}
