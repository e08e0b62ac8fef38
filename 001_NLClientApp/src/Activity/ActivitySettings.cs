/*
 * Holds the activity view's display settings: how application names are shown, the in and out
 * value highlighters, sorting, visibility and a list of column profiles, one of which is active.
 * The shared instance is loaded once through NLSettings. It is replaced with fresh defaults when
 * its stored version is older, and completed by Init otherwise. Setters and profile add or remove
 * calls raise events so views can refresh. Column lookups always go through the active profile, so
 * changing ActiveColProfileIx changes every column answer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NetLimiter;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Activity
{
    [Serializable]
    public class ActivitySettings
    {
        public const int Version = 2;

        static ActivitySettings _default;
        public static ActivitySettings Default
        {
            get
            {
                if (ActivitySettings._default == null)
                {
                    // Reads the instance stored under the key ActivitySettings, getting null when
                    // none is stored.
                    ActivitySettings._default = NLSettings.Default.GetValue("ActivitySettings", (ActivitySettings)null);
                    // A stored instance whose _version is below the current Version, for example 1
                    // against 2, is dropped so its layout is rebuilt from defaults instead of
                    // patched.
                    if (ActivitySettings._default != null && ActivitySettings._default._version < Version)
                        ActivitySettings._default = null;

                    // New defaults are written back under the same key, while a loaded instance
                    // gets Init so its version is raised and missing sort defaults and profiles
                    // are filled in. Reading Default inside this block returns the already set
                    // _default, so it does not load again.
                    if (ActivitySettings._default == null)
                    {
                        ActivitySettings._default = new ActivitySettings();
                        NLSettings.Default.SetValue("ActivitySettings", Default);
                    }
                    else
                        Default.Init();
                }
                return ActivitySettings._default;
            }
        }

        /// <summary>
        /// Stored with the instance and compared against Version when loaded; Init sets it to
        /// Version.
        /// </summary>
        int _version;

        AppNameType _appNameType = AppNameType.FileDesc;

        public AppNameType AppNameType
        {
            get { return _appNameType; }
            set
            {
                // AppNameTypeChanged is raised only on a real change, so assigning the current
                // value is silent.
                if (_appNameType != value)
                {
                    _appNameType = value;
                    if (AppNameTypeChanged != null) AppNameTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        ValHighlighterType _inHighlighterType = ValHighlighterType.GrayLow;
        public ValHighlighterType InHighlighterType
        {
            get { return _inHighlighterType; }
            set
            {
                if (_inHighlighterType != value)
                {
                    _inHighlighterType = value;
                    // Both highlighter setters raise the same HighlighterChange event, so a
                    // handler cannot tell which side changed.
                    HighlighterChange?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        ValHighlighterType _outHighlighterType = ValHighlighterType.GrayLow;
        public ValHighlighterType OutHighlighterType
        {
            get { return _outHighlighterType; }
            set
            {
                if (_outHighlighterType != value)
                {
                    _outHighlighterType = value;
                    HighlighterChange?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int ActiveColProfileIx { get; set; } = 0;
        /// <summary>
        /// Indexes the list directly, so any index outside 0 to Count minus 1, including every
        /// index on an empty list, throws instead of returning null.
        /// </summary>
        public ColProfile ActiveColProfile
        {
            get { return _colProfiles[ActiveColProfileIx]; }
        }

        public ReadOnlyCollection<ColProfile> ColProfiles
        {
            get { return _colProfiles.AsReadOnly(); }
        }

        public NLNodeCompareType CompareType { get { return _compareType; } set { _compareType = value; } }
        public int SortDirection { get { return _sortDirection; } set { _sortDirection = value; } }

        public ActivityVisibilityType VisibilityType { get; set; }

        NLNodeCompareType _compareType;
        int _sortDirection;

        List<ColProfile> _colProfiles;

        /// <summary>
        /// Follows the active profile, so the columns returned change whenever ActiveColProfileIx
        /// does.
        /// </summary>
        public IEnumerable<ActivityColumnInfo> ColumnInfos
        {
            get { return ActiveColProfile.Columns; }
        }

        public ActivitySettings()
        {
            Init();
        }

        /// <summary>
        /// Runs from the constructor and again on each loaded instance from Default, so every step
        /// must cope with fields that are already set.
        /// </summary>
        private void Init()
        {
            _version = Version;
            // A zero direction means none was ever set, since a chosen direction is non-zero; it
            // then defaults to ascending by name.
            if (_sortDirection == 0)
            {
                _sortDirection = 1;
                _compareType = NLNodeCompareType.Name;
            }

            InitColProfiles();
        }

        /// <summary>
        /// The field: target puts NonSerialized on the event's delegate field, so subscribers are
        /// not stored with the settings.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ColumnEnabledMapChange;
        public void OnColumnEnabledMapChange()
        {
            if (ColumnEnabledMapChange != null)
            {
                ColumnEnabledMapChange(this, EventArgs.Empty);
            }
        }

        [field: NonSerialized]
        public event EventHandler AppNameTypeChanged;

        /// <summary>
        /// Returns null when the active profile has no column with this id.
        /// </summary>
        public ActivityColumnInfo GetColumnInfo(ActivityColumnId id)
        {
            return ActiveColProfile.Columns.FirstOrDefault(x => x.ColumnId == id);
        }

        [field: NonSerialized]
        public event EventHandler ColumnInfoChanged;
        public void OnColumnInfoChanged()
        {
            var c = ColumnInfoChanged;
            if (c != null)
                c(this, EventArgs.Empty);
        }

        private void InitColProfiles()
        {
            if (_colProfiles == null) _colProfiles = new List<ColProfile>();
            // Clamping runs before defaults are added: on an empty list the index becomes 0, which
            // is valid once the three profiles exist, and an index of 5 with three profiles also
            // becomes 0.
            if (ActiveColProfileIx < 0 || ActiveColProfileIx >= _colProfiles.Count) ActiveColProfileIx = 0;
            // Loaded profiles get their missing columns and the parts that are not saved.
            foreach (var profile in _colProfiles)
                profile.InitColumnInfo();
            // Only an empty list gets the three default profiles; existing profiles are kept.
            if (ColProfiles.Any()) return;

            var status = AddColProfile("Status");
            if (status != null)
            {
                status.StatusColumnInfo.IsEnabled = true;
            }

            var limiter = AddColProfile("Limiter");
            if (limiter != null)
            {
                limiter.PriColumnInfo.IsEnabled = true;
                limiter.LimitInColumnInfo.IsEnabled = true;
                limiter.LimitOutColumnInfo.IsEnabled = true;
            }

            var blocker = AddColProfile("Blocker");
            if (blocker != null)
            {
                blocker.FwInColumnInfo.IsEnabled = true;
                blocker.FwOutColumnInfo.IsEnabled = true;
            }
        }

        [field: NonSerialized]
        public event EventHandler<ColProfilesEventArgs> ColProfilesChanged;

        /// <summary>
        /// Appends at the end, so existing indexes, including ActiveColProfileIx, stay valid; names
        /// are not checked for duplicates.
        /// </summary>
        public ColProfile AddColProfile(string name)
        {
            var p = new ColProfile
            {
                Name = name
            };
            p.InitColumnInfo();
            _colProfiles.Add(p);
            // When reached from the constructor through Init, no handler can be attached yet, so
            // the default profiles raise no events.
            ColProfilesChanged?.Invoke(this, new ColProfilesEventArgs { Added = p });
            return p;
        }

        /// <summary>
        /// Keeps the active profile active when one before it is removed. When the active index
        /// runs past the end, it moves to the last remaining profile; with an empty list it
        /// becomes 0, which ActiveColProfile cannot index.
        /// </summary>
        public bool RemoveColProfile(ColProfile profile)
        {
            // The index is taken before Remove because the profile can no longer be found
            // afterward.
            var removedIx = _colProfiles.IndexOf(profile);
            if (_colProfiles.Remove(profile))
            {
                if (removedIx < ActiveColProfileIx) ActiveColProfileIx--;
                if (ActiveColProfileIx >= _colProfiles.Count)
                {
                    ActiveColProfileIx = _colProfiles.Count - 1;
                    if (ActiveColProfileIx < 0) ActiveColProfileIx = 0;
                }
                ColProfilesChanged?.Invoke(this, new ColProfilesEventArgs { Removed = profile });
                return true;
            }
            return false;
        }

        [field: NonSerialized]
        public event EventHandler HighlighterChange;
    }
}
