/*
 * Edits a limit rule's byte value as text in a chosen unit. The Limit text is cached and rebuilt
 * from Rule.Limit whenever the unit changes. Typed text is converted back to bytes, checked to lie
 * above zero and within uint range, and stored in the rule, with the error message for the upper
 * bound built once.
 */
using System;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.Settings;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public class InlineLimitRuleVM : InlineRuleVM
    {

        public LimitRuleVM Rule => base.Rule as LimitRuleVM;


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

                    // Dropping the cached text makes the getter reformat the stored limit in the
                    // new unit.
                    _limit = null;
                    OnPropertyChanged(nameof(Limit));
                }
            }
        }

        private string _maxErrorMessage;

        private string _limit;

        public string Limit
        {
            get
            {
                // Rounded to four decimals, e.g. 1.23456 becomes 1.2346.
                return _limit ?? (_limit = Math.Round(ByteValueConverter.Convert(Rule.Limit, SelectedUnits), 4).ToString());
            }
            set
            {

                if (_limit != value || Rule.Model.InternalId == 0) // new rule
                {
                    // Kept before validation, so text that fails the checks below stays in the
                    // box.
                    _limit = value;


                    if (_limit != null)
                    {
                        var v = ByteValueConverter.Convert(value, SelectedUnits);

                        if (v <= 0)
                        {
                            throw new Exception("Invalid value");
                        }

                        if (v > uint.MaxValue) // max uint value
                        {
                            _maxErrorMessage = _maxErrorMessage ?? GetMaxLimitErrorMessage();
                            ErrorMessage = _maxErrorMessage;
                            throw new Exception(ErrorMessage);
                        }

                        // Cleared only after both checks pass; the rule is not saved here, the
                        // control's Enter key and OK button call SaveRule.
                        HasError = false;

                        Rule.Limit = (uint)v;
                        OnPropertyChanged(nameof(Limit));
                    }


                }
            }
        }




        public InlineLimitRuleVM(InlineRuleEditorVM editor, LimitRuleVM rule, bool existing)
            : base(editor, rule, existing)
        {
            // Starts in units chosen from the current limit and the general byte-unit setting.
            SelectedUnits = ByteValueConverter.GetAutoUnits(rule.Limit, GeneralSettings.Default.ByteUnits);
        }

        public static string GetMaxLimitErrorMessage()
        {
            var v = LangExtension.GetString("ErrMsgMaxLimit");
            var s = new ByteValueConverter() { RoundEnabled = false }.Convert((double)uint.MaxValue);
            return v.Replace("{size}", s);
        }
    }
}
