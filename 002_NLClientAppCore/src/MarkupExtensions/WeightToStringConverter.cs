/*
 * Shows a rule weight either as its value, with the zero and maximum weights replaced by localized
 * words, or as a localized description. Descriptions use fixed texts for the weights 0 to 3 and a
 * template for every other weight.
 */
using NetLimiter.Service;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class WeightToStringConverter : IValueConverter
    {
        public WeightToStringType Type { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 turns null into 0 and throws on values it cannot convert.
            int weight = System.Convert.ToInt32(value);
            switch (this.Type)
            {
                case WeightToStringType.Value:
                    return WeightToString(weight);
                case WeightToStringType.Descritpion:
                    return WeightToDescription(weight);
              
                default:
                    // Any other Type value returns the input's own text.
                    return value.ToString();
            }
        }


        public static string WeightToString(int weight)
        {
            if (weight == 0)
                return LangExtension.GetString("RuleWeightValue0");
            else if (weight == NetLimiter.Service.Rule.MaxRuleWeight)
                return LangExtension.GetString("RuleWeightValueMax");
            else return weight.ToString();
        }

        public static string WeightToDescription(int weight)
        {
            // set type 0 - 1 - 2 - 3 get treatment description for presets
            // else return weight as string
            if (weight >= 0 && weight <= 3)
            {
                return LangExtension.GetString(string.Format("RuleWeightDesc{0}", weight));
            }
            else
            {
                string weightText = WeightToString(weight);
                // Example: weight 5 puts the text 5 in place of {weight}, while the maximum weight
                // puts its localized word there instead.
                return LangExtension.GetString("RuleWeightDesc").Replace("{weight}", weightText);

            }
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
