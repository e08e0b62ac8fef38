/*
 * Chooses the WPF DataTemplate for each item in an info tree by testing the item's runtime
 * view-model type and returning one of the template properties assigned to this selector. The
 * order of the checks matters. Application and instance nodes also look at their FilePath, so that
 * forward entries get their own templates.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Info
{
    public class InfoNodeTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template property stays null unless it is assigned, typically in XAML, and null is
        /// then what SelectTemplate returns for that kind of item.
        /// </summary>
        public DataTemplate NetworkTemplate { get; set; }
        public DataTemplate AppTemplate { get; set; }
        public DataTemplate FilterTemplate { get; set; }
        public DataTemplate RuleTemplate { get; set; }
        public DataTemplate QuotaTemplate { get; set; }

        public DataTemplate InstNodeTemplate { get; set; }
        public DataTemplate CnnNodeTemplate { get; set; }
        public DataTemplate TopNodeTemplate { get; set; }


        public DataTemplate StorePkgFltTemplate { get; set; }
        public DataTemplate SvcPkgFltTemplate { get; set; }

        public DataTemplate ForwardAppTemplate { get; set; }
        public DataTemplate ForwardInstTemplate { get; set; }

        public DataTemplate TagsNodeTemplate { get; set; }
        public DataTemplate FiltersNodeTemplate { get; set; }
        /// <summary>
        /// Checks run top to bottom and the first match wins, so an item of several listed types
        /// gets the earliest template. This is why the package filters are tested before FilterVM,
        /// and QuotaRuleVM before RuleVM.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Core.ViewModels.NetworkVM) 
                return NetworkTemplate;

            if (item is Core.ViewModels.AppVM app)
            {
                // The == comparison is exact and case-sensitive, so only that literal path, with a
                // single backslash, selects the forward template.
                if (app.FilePath == "netlimiter\\forward")
                    return ForwardAppTemplate;
                else
                    return AppTemplate;
            }

            if (item is Core.ViewModels.TagsNode)
                return TagsNodeTemplate;
            if (item is Core.ViewModels.FiltersNode)
                return FiltersNodeTemplate;

            if (item is Core.ViewModels.StorePackageFilterVM)
                return StorePkgFltTemplate;
            if (item is Core.ViewModels.SvcPackageFilterVM)
                return SvcPkgFltTemplate;
            if (item is Core.ViewModels.FilterVM)
                return FilterTemplate;
            if (item is Core.ViewModels.QuotaRuleVM)
                return QuotaTemplate;
            if (item is Core.ViewModels.RuleVM)
                return RuleTemplate;

            if (item is Core.ViewModels.NLInstNodeVM inst)
            {
                if (inst.FilePath == "netlimiter\\forward")
                    return ForwardInstTemplate;
                else
                    return InstNodeTemplate;
            }
            if (item is Core.ViewModels.NLCnnNodeVM)
            {
                return CnnNodeTemplate;
            }
            if (item is Core.ViewModels.NLTopNodeVM)
            {
                return TopNodeTemplate;
            }
            // Items matching none of the checks fall through to the base selector, which returns
            // null.
            return base.SelectTemplate(item, container);
        }
    }
}
