/*
 * Chooses how a lookup entry is shown by its runtime type: IP whois entries get IpWhoisTemplate,
 * DNS whois entries get DomainWhoisTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Modules.CnnInfo
    {

        class InfoTemplateSelector : DataTemplateSelector
        {
            public DataTemplate IpWhoisTemplate { get; set; }
            public DataTemplate DomainWhoisTemplate { get; set; }
            
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if(item is CnnInfoIpWhois)
                {
                   return IpWhoisTemplate;
                }
                else if(item is CnnInfoDnsWhois)
                {
                    return DomainWhoisTemplate;
                }

                // Any other item gets no template from this selector.
                return null;
            }

        }


}
