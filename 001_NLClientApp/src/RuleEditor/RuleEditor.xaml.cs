using System;
using System.Linq;
using System.Windows;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using NLClientApp.Modules.RuleTable;

namespace NLClientApp.RuleEditor
{
    /// <summary>
    /// Interaction logic for RuleEditor.xaml: adds or edits one rule through RuleEditorVM and
    /// closes with DialogResult true once the rule is saved.
    /// </summary>
    public partial class RuleEditor : Window
    {
        public RuleEditorVM ViewModel => DataContext as RuleEditorVM;

        /// <summary>
        /// Edits a clone of the rule; the rule itself changes only through the service.
        /// </summary>
        public RuleEditor(RuleVM ruleToEdit)
            : this(new RuleEditorVM(ruleToEdit))
        {
        }

        /// <summary>
        /// Adds a rule for the node (the given rule, or one of each type); with a parent quota
        /// the new rule joins that quota's overflow rules.
        /// </summary>
        public RuleEditor(INodeWithFilter node, RuleVM ruleToCreate = null, QuotaRuleVM parentQuota = null)
            : this(new RuleEditorVM(node, ruleToCreate))
        {
            if (parentQuota != null)
                ViewModel.SetParentQuota(parentQuota);
        }

        RuleEditor(RuleEditorVM vm)
        {
            InitializeComponent();

            // A quota's overflow rules are looked up through its filter, or the node it is added
            // for; they are cloned, so only Save changes them.
            var quota = vm.Rules.OfType<QuotaRuleVM>().FirstOrDefault();
            var node = quota?.Filter ?? vm.Node;
            if (quota != null && node != null)
                vm.RuleTable = new RuleTableVM(node, false, true, null, quota);

            DataContext = vm;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.Save(ViewModel.RuleTable);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }

        private void BtnCondAdd_Click(object sender, RoutedEventArgs e)
        {
            var editor = new TimeConditionEditor { Owner = this };
            if (editor.ShowDialog() == true)
                ViewModel.SelectedRule.TimeConditions.Add(editor.ViewModel.Condition);
        }

        private void BtnCondDelete_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cond in LBConditions.SelectedItems.OfType<TimeConditionVM>().ToList())
                ViewModel.SelectedRule.TimeConditions.Remove(cond);
        }
    }
}
