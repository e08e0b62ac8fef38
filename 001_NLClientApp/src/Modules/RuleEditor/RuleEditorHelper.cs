/*
 * Saves a rule from the rule editor: a stored rule is updated in place, while a new one is
 * attached to the chosen filter or app filter, optionally joined with a zone through an AND
 * filter. Any filter not yet in the model is added first.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Linq;

namespace NLClientApp.Modules.RuleEditor
{
    public static class RuleEditorHelper
    {
        // returns new rule
        public static (Filter fltModel, bool fltCreated, Rule ruleModel) SaveRule(NLClientVM client, NLClientApp.RuleEditor.FilterSelectItem filterItem, Rule rule, FilterVM zoneFilter = null)
        {
            bool fltCreated = false;
            // A non-zero InternalId marks a rule the model already holds, so only an update is
            // sent and no filter is returned.
            if (rule.InternalId != 0)
            {
                var updInfo = client.Model.UpdateRule(rule);
                return (null, false, updInfo.Rule);
            }
            else
            {
                Filter fltModel;
                if (filterItem?.Filter != null)
                    fltModel = filterItem.Filter.Model;
                else if (filterItem?.AppId != null && !filterItem.AppId.IsEmpty)
                {
                    var appFlt = client.GetOrCreateAppFilter(filterItem.AppId);
                    fltModel = appFlt.Model;
                }
                else
                    throw new Exception("Filter not selected");

                // fltCreated tells the caller whether this call added any filter, either the base
                // filter here or the combined zone filter below.
                fltCreated = fltModel.InternalId == 0;
                if (fltCreated)
                    fltModel = client.Model.AddFilter(fltModel);

                Filter combinedFlt = null;
                if (zoneFilter != null)
                {
                    if (!zoneFilter.IsZone)
                        throw new Exception("Zone filter expected");

                    // Reuses the first existing filter whose base list holds both the filter and
                    // the zone, so new rules for the same pair share one AND filter.
                    combinedFlt = client.Model.Filters.FirstOrDefault(x => x.BaseFilters != null && x.BaseFilters.Contains(fltModel.Id) && x.BaseFilters.Contains(zoneFilter.Model.Id));

                    if (combinedFlt == null)
                    {
                        combinedFlt = new Filter(FilterType.AND);
                        combinedFlt.BaseFilters.Add(fltModel.Id);
                        combinedFlt.BaseFilters.Add(zoneFilter.Model.Id);
                        combinedFlt = client.Model.AddFilter(combinedFlt);
                        fltCreated = true;
                    }
                }
                else
                {
                    combinedFlt = fltModel;
                }


                var ruleModel = client.Model.AddRule(combinedFlt.Id, rule);

                return (combinedFlt, fltCreated, ruleModel);
            }
        }


    }
}
