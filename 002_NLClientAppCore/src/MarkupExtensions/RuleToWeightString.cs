using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    /// <summary>
    /// Turns an FwRuleVM into weight text: the effective or the model weight, and for a model
    /// weight of zero a localized default label.
    /// </summary>
    public class RuleToWeightString : IValueConverter
    {
        public bool UseEffectiveWeight { get; set; } = true;
        public bool UseDefaultString { get; set; } = true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ViewModels.FwRuleVM vm)
            {
                int weight = UseEffectiveWeight ? vm.EffectiveWeight : vm.Model.Weight;
                string str;
                // The zero test always uses the model weight, even when the effective weight is
                // shown. With a model weight of 0 and an effective weight of 5, this gives "5
                // (label)", or just the label when UseEffectiveWeight is false.
                if (UseDefaultString && vm.Model.Weight == 0)
                {
                    string defStr = LangExtension.GetString("RuleWeightValue0");

                    str = UseEffectiveWeight ? 
                        $"{weight} ({defStr})" :
                        defStr;
                }
                else
                    str = weight.ToString();
                return str;
            }

            // Items that are not rules give an empty string.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
