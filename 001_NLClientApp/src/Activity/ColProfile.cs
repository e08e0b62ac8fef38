/*
 * Describes a named, serializable set of activity columns, plus a view model that wraps the
 * profile's name. ColProfile keeps one ActivityColumnInfo per column in separate properties, and
 * Columns yields them in a fixed order. InitColumnInfo must run after a profile is created or
 * deserialized. It creates any column that is still null with default settings, sets the compare
 * type again on existing columns except Name and Status, and assigns the firewall license checks.
 * ColProfilesEventArgs carries a profile that was added or removed, and ColProfileVM raises a
 * change notice when the name is set.
 */
using System;
using System.Collections.Generic;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using NetLimiter.Service;
using NLClientApp;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Design;
using NLClientApp.Core;

namespace NLClientApp.Activity
{
    [Serializable]
    public class ColProfile
    {
        public string Name { get; set; }

        /// <summary>
        /// Yields the eleven column properties in this fixed order, including nulls for any that
        /// are not yet set, so InitColumnInfo must run before the columns are enumerated.
        /// </summary>
        public IEnumerable<ActivityColumnInfo> Columns
        {
            get
            {
                yield return NameColumnInfo;
                yield return RateInColumnInfo;
                yield return RateOutColumnInfo;
                yield return TotalInColumnInfo;
                yield return TotalOutColumnInfo;
                yield return LimitInColumnInfo;
                yield return LimitOutColumnInfo;
                yield return FwInColumnInfo;
                yield return FwOutColumnInfo;
                yield return PriColumnInfo;
                yield return StatusColumnInfo;
            }

        }

        public ActivityColumnInfo NameColumnInfo { get; set; }
        public ActivityColumnInfo RateInColumnInfo { get; set; }
        public ActivityColumnInfo RateOutColumnInfo { get; set; }
        public ActivityColumnInfo TotalInColumnInfo { get; set; }
        public ActivityColumnInfo TotalOutColumnInfo { get; set; }
        public ActivityColumnInfo LimitInColumnInfo { get; set; }
        public ActivityColumnInfo LimitOutColumnInfo { get; set; }
        public ActivityColumnInfo FwInColumnInfo { get; set; }
        public ActivityColumnInfo FwOutColumnInfo { get; set; }
        public ActivityColumnInfo PriColumnInfo { get; set; }
        public ActivityColumnInfo StatusColumnInfo { get; set; }

        /// <summary>
        /// Can run more than once. Existing columns keep their width, position, enabled state and
        /// units, and only their compare type and license checks are assigned again. This is how a
        /// loaded profile gets back its sort compare types and the CheckLicense delegates.
        /// </summary>
        public void InitColumnInfo()
        {
            #region init column info

            // The name column is the only one created with DefaultSortDirection 1 instead of -1.
            // Its compare type is left at the constructor default, Name.
            if (NameColumnInfo == null)
            {
                NameColumnInfo = new ActivityColumnInfo(ActivityColumnId.Name)
                {
                    DefaultSortDirection = 1,
                    IsEnabled = true
                };
            }

            if (RateInColumnInfo == null)
            {
                // Both rate columns start enabled and format their byte values as rates.
                RateInColumnInfo = new ActivityColumnInfo(ActivityColumnId.RateIn)
                {
                    IsEnabled = true,
                    ByteUnitsSettings = new()
                    {
                        IsRate = true
                    }
                };
            }
            // Assigned outside the null check, so a loaded profile whose column has a different
            // compare type is reset to the one that belongs to this column.
            RateInColumnInfo.CompareType = NLNodeCompareType.RateIn;

            if (RateOutColumnInfo == null)
            {
                RateOutColumnInfo = new ActivityColumnInfo(ActivityColumnId.RateOut)
                {
                    IsEnabled = true,
                    ByteUnitsSettings = new()
                    {
                        IsRate = true
                    }
                };
            }
            RateOutColumnInfo.CompareType = NLNodeCompareType.RateOut;

            if (TotalInColumnInfo == null)
            {
                // Total columns start disabled, with byte units that are not rates.
                TotalInColumnInfo = new ActivityColumnInfo(ActivityColumnId.TotalIn)
                { ByteUnitsSettings = new() };
            }
            TotalInColumnInfo.CompareType = NLNodeCompareType.TotalIn;

            if (TotalOutColumnInfo == null)
            {
                TotalOutColumnInfo = new ActivityColumnInfo(ActivityColumnId.TotalOut) { ByteUnitsSettings = new() };
            }
            TotalOutColumnInfo.CompareType = NLNodeCompareType.TotalOut;

            if (PriColumnInfo == null)
            {
                PriColumnInfo = new ActivityColumnInfo(ActivityColumnId.Priority);
            }
            PriColumnInfo.CompareType = NLNodeCompareType.Priority;

            if (LimitInColumnInfo == null)
            {
                // Limit columns start disabled but format their values as rates, like the rate
                // columns.
                LimitInColumnInfo = new ActivityColumnInfo(ActivityColumnId.LimitIn)
                {
                    ByteUnitsSettings = new()
                    {
                        IsRate = true
                    }
                };
            }
            LimitInColumnInfo.CompareType = NLNodeCompareType.LimitIn;

            if (LimitOutColumnInfo == null)
            {
                LimitOutColumnInfo = new ActivityColumnInfo(ActivityColumnId.LimitOut)
                {
                    ByteUnitsSettings = new()
                    {
                        IsRate = true
                    }
                };
            }
            LimitOutColumnInfo.CompareType = NLNodeCompareType.LimitOut;

            if (FwInColumnInfo == null)
            {
                FwInColumnInfo = new ActivityColumnInfo(ActivityColumnId.FwIn);
            }
            FwInColumnInfo.CompareType = NLNodeCompareType.FwIn;
            // Only the two firewall columns get a license check, which passes when the license
            // supports the firewall feature. It is reassigned on every call because the delegate
            // is not serialized.
            FwInColumnInfo.CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Firewall);

            if (FwOutColumnInfo == null)
                FwOutColumnInfo = new ActivityColumnInfo(ActivityColumnId.FwOut);
            FwOutColumnInfo.CompareType = NLNodeCompareType.FwOut;
            FwOutColumnInfo.CheckLicense = lic => lic.SupporetedFeatures.IsSupported(ProductFeatures.Firewall);

            // Unlike the other columns, Status gets its compare type only when it is created, so a
            // loaded Status column keeps the compare type it was saved with.
            if (StatusColumnInfo == null)
            {
                StatusColumnInfo = new ActivityColumnInfo(ActivityColumnId.Status)
                {
                    CompareType = NLNodeCompareType.Status
                };
            }

            #endregion
        }
    }

    /// <summary>
    /// Each property stays null unless the sender sets it.
    /// </summary>
    public class ColProfilesEventArgs : EventArgs
    {
        public ColProfile Added { get; set; }
        public ColProfile Removed { get; set; }
    }

    public class ColProfileVM : ViewModel
    {
        public ColProfile Model { get; protected set; }

        /// <summary>
        /// Writes the new name through to the wrapped profile, then notifies bindings of Name.
        /// </summary>
        public string Name
        {
            get => Model.Name;
            set
            {
                Model.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public ColProfileVM(ColProfile profile)
        {
            Model = profile;
        }
    }
}
