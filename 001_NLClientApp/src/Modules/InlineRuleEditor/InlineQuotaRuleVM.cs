/*
 * Edits a quota rule's byte amount as text in a chosen unit, caching the text and rebuilding it
 * from Rule.Quota when the unit changes. Each accepted entry is converted to bytes, checked to be
 * above zero and within long range, stored and saved at once.
 */
using System;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineQuotaRuleVM : InlineRuleVM
    {


        public QuotaRuleVM Rule => base.Rule as QuotaRuleVM;

        private ByteUnits _selectedUnits;

       

        public ByteUnits SelectedUnits
        {
            get { return _selectedUnits; }
            set
            {
                if (_selectedUnits != value)
                {
                    _selectedUnits = value;
                    OnPropertyChanged(nameof(SelectedUnits));
                   
                    // Forces the getter to reformat the stored quota in the new unit.
                    _quota = null;
                    OnPropertyChanged(nameof(Quota));

                    
                }
            }
        }

        private string _quota;

        public string Quota
        {
            get
            {
                return _quota ?? (_quota = Math.Round(ByteValueConverter.Convert(Rule.Quota, SelectedUnits), 4).ToString());
            }
            set
            {

                if (_quota != value || Rule.Model.InternalId == 0) // new rule
                {
                    // Stored before the checks, so rejected text stays displayed while the rule
                    // keeps its previous quota.
                    _quota = value;

                    if (_quota != null)
                    {
                        var v = ByteValueConverter.Convert(value, SelectedUnits);

                        if (v <= 0)
                        {
                            throw new ArgumentException();
                        }

                        if (v > long.MaxValue)
                        {
                            throw new ArgumentException();
                        }

                        // Unlike the limit editor, a valid value is saved immediately rather than
                        // waiting for Enter or OK.
                        Rule.Quota = (long)v;
                        SaveRule();
                        OnPropertyChanged(nameof(Quota));
                    }
                }
            }
        }

        public InlineQuotaRuleVM(InlineRuleEditorVM editor,  QuotaRuleVM rule, bool existing)
            : base(editor, rule, existing)
        {
            // Initial units follow the quota's size and the general byte-unit setting.
            SelectedUnits = ByteValueConverter.GetAutoUnits(rule.Quota, GeneralSettings.Default.ByteUnits);
        }
    }
}
