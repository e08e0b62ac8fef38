using System.Collections.Generic;
using System.Linq;
using NetLimiter.Service;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// What kind of node a filter stands for, read from its functions.
    /// </summary>
    public static class FilterVMExtensions
    {
        /// <summary>
        /// True for the filter of just this application: no base filters and one matching
        /// FFAppIdEqual function holding only this app id (as NLClientVM.CreateAppFilter makes it).
        /// </summary>
        public static bool IsAppFilter(this FilterVM flt, AppId appId)
        {
            return appId != null && HasOnlyValue<FFAppIdEqual, AppId>(flt.Model, appId);
        }

        /// <summary>
        /// True for the filter of just this process: no base filters and one matching
        /// FFProcessIdEqual function holding only this id (as NLClientVM.CreatePidFilter makes it).
        /// </summary>
        public static bool IsProcessFilter(this FilterVM flt, ulong processId)
        {
            return HasOnlyValue<FFProcessIdEqual, ulong>(flt.Model, processId);
        }

        /// <summary>
        /// True for the filter of just this connection node: no base filters and one matching
        /// FFConnectionNodeIdEquals function holding only its id (as NLClientVM.CreateCnnFilter
        /// makes it).
        /// </summary>
        public static bool IsCnnFilter(this FilterVM flt, ulong cnnId)
        {
            return HasOnlyValue<FFConnectionNodeIdEquals, ulong>(flt.Model, cnnId);
        }

        /// <summary>
        /// True for a filter with no base filters and one matching TFunction holding only value.
        /// </summary>
        internal static bool HasOnlyValue<TFunction, T>(Filter model, T value) where TFunction : FilterFunctionT<T>
        {
            return (model.BaseFilters == null || model.BaseFilters.Count == 0)
                && model.Functions != null
                && model.Functions.Count == 1
                && model.Functions[0] is TFunction ff
                && ff.IsMatch
                && ff.Values.Count == 1
                && EqualityComparer<T>.Default.Equals(value, ff.Values[0]);
        }

        /// <summary>
        /// True for a filter made only of matching FFTagEqual functions, with no base filters.
        /// </summary>
        public static bool IsTagFilter(this FilterVM flt)
        {
            var model = flt.Model;
            return model.Functions != null && model.Functions.Count > 0
                && (model.BaseFilters == null || model.BaseFilters.Count == 0)
                && model.Functions.All(x => x is FFTagEqual && x.IsMatch);
        }
    }
}
