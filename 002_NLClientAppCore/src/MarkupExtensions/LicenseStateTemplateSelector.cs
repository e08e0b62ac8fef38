/*
 * Chooses a license notice template from the NLLicenseVM flags, checked in a fixed order so that
 * the first true flag wins.
 */
using NLClientApp.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class LicenseStateTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CancelledTemplate { get; set; }
        public DataTemplate TestingExpiredTemplate { get; set; }
        public DataTemplate TrialExpiredTemplate { get; set; }
        public DataTemplate RecurringRegExpiredTemplate { get; set; }
        public DataTemplate NonRecurringRegExpiredTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is NLLicenseVM vm)
            {
                // Cancellation is checked first, so it wins over any expiration flag.
                if (vm.IsCancelled)
                    return CancelledTemplate;
                // A testing expiration gets the same template as a trial expiration.
                if (vm.IsTestingExpiration)
                    return TrialExpiredTemplate;
                if (vm.IsTrialExpiration)
                    return TrialExpiredTemplate;
                if (vm.IsRegExpirationRecurring)
                    return RecurringRegExpiredTemplate;
                if (vm.IsRegExpirationNonRecurring)
                    return NonRecurringRegExpiredTemplate;
            }

            // Other items and licenses with none of these flags get no template.
            return null;
        }
    }
}
