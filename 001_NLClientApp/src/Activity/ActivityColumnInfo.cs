/*
 * Holds the stored settings of one activity-list column: which column it is, how its rows compare
 * when sorted, its width, position, default sort direction, whether it is shown, and how byte
 * values are formatted.
 */
using NetLimiter.Service;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;
using System;

namespace NLClientApp.Activity
{
    [Serializable]
    public class ActivityColumnInfo
    {
        public ActivityColumnId ColumnId { get; protected set; }
        public NLNodeCompareType CompareType { get; set; } = NLNodeCompareType.Name;
        public string Name => Enum.GetName(typeof(ActivityColumnId), ColumnId);
        /// <summary>
        /// Not saved (delegates can't be serialized); ColProfile.InitColumnInfo sets it again.
        /// </summary>
        [field: NonSerialized]
        public Predicate<NLLicense> CheckLicense { get; set; }

        /// <summary>
        /// The constructor sets neither Width nor Position, so they stay at -1 and int.MaxValue
        /// unless they are assigned later.
        /// </summary>
        public double Width = -1;
        public int Position = int.MaxValue;
        public int DefaultSortDirection = -1;
        public bool IsEnabled = false;
        public ByteUnitsSettings ByteUnitsSettings;

        public ActivityColumnInfo(ActivityColumnId id, NLNodeCompareType compareType = NLNodeCompareType.Name,
            int defaultSortDirection = -1, bool isEnabled = false, ByteUnitsSettings byteValueSettings = null)
        {
            ColumnId = id;
            CompareType = compareType;
            DefaultSortDirection = defaultSortDirection;
            IsEnabled = isEnabled;
            ByteUnitsSettings = byteValueSettings;
        }
    }
}
