/*
 * Hosts the inline rule editor inside a popup. Init gives it a fresh InlineRuleEditorVM whose
 * close action shuts the popup; OnApplyTemplate finds that popup among the visual parents and
 * hooks its open and close events, focusing the first text box on open and telling the view model
 * on close. Enter and OK save the rule the input belongs to unless it has an error, Escape closes
 * without saving, and the remaining handlers delete rules, show quota status or hand a rule to the
 * advanced editor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Locktime.Wpf;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.InlineRuleEditor
{
    /// <summary>
    /// Interaction logic for InlineRuleEditorCtrl.xaml
    /// </summary>
    public partial class InlineRuleEditorCtrl : UserControl
    {
        public Popup Popup { get; protected set; }

        public InlineRuleEditorVM ViewModel => DataContext as InlineRuleEditorVM;



        public InlineRuleEditorCtrl()
        {
            // Handles the open-advanced-editor command raised from inside the control; its
            // parameter is the InlineRuleVM to edit.
            CommandBindings.Add(new CommandBinding(RuleEdCommands.OpenAdvEditorCommand, OnEditRuleAdvanced));

            InitializeComponent();
            // Stays empty until Init supplies the view model.
            DataContext = null;
        }

        public void Init(INodeWithFilter node, QuotaRuleVM parentQuota = null)
        {
            DataContext = new InlineRuleEditorVM(node, parentQuota);
            ViewModel.CloseAction = () => { Popup.IsOpen = false; };
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks a previously found popup so a reapplied template does not leave duplicate
            // handlers.
            if (Popup != null)
            {
                Popup.Opened -= Popup_Opened;
                Popup.Closed -= Popup_Closed;
            }

            Popup = this.FindVisualParentEx<Popup>();

            if (Popup != null)
            {
                Popup.Opened += Popup_Opened;
                Popup.Closed += Popup_Closed;
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            ViewModel.OnClosed();
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // Focusing and selecting all text lets a typed number replace the current value
            // straight away.
            var textBox = this.FindVisualChild<TextBox>(false);

            if (textBox != null)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (Popup != null)
                {
                    Popup.IsOpen = false;
                }
            }
            else if (e.Key == Key.Return)
            {
                var textBox = Keyboard.FocusedElement as TextBox;

                if (textBox != null)
                {
                    var b = e.OriginalSource as FrameworkElement;
                 
                    if (b != null)
                    {
                        if(b.DataContext is InlineRuleVM rule)
                        {
                            // An invalid entry keeps the popup open so the user can correct it.
                            if (rule.HasError)
                            {
                                return;
                            }

                            // Pushes the text still held by the focused box into the bound
                            // property before SaveRule reads the rule.
                            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                            rule.SaveRule();
                        }
                    }
                }

                // Reached also when no text box has focus, so Enter then closes the popup without
                // saving.
                if (Popup != null)
                {
                    Popup.IsOpen = false;
                }
            }
        }



        private void BtnDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var ctrl = sender as FrameworkElement;

            if (ctrl != null)
            {
                var rule = ctrl.DataContext as InlineRuleVM;

                if (rule != null)
                {
                    rule.Delete();

                    // Closes the popup once the last rule has been deleted.
                    if(!ViewModel.Rules.Any())
                    {
                        Popup.IsOpen = false;
                    }
                }
            }
        }

        private void BtnShowQuotaSts_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var ctrl = sender as FrameworkElement;

            if (ctrl != null)
            {
                var rule = ctrl.DataContext as InlineRuleVM;

                if (rule != null)
                {
                    if(rule.Rule is QuotaRuleVM quotaRule)
                    {
                        Popup.IsOpen = false;
                        DefaultCommands.ShowQuotaStatus(quotaRule);
                    }
                }
            }
        }

        private void OnEditRuleAdvanced(object sender, ExecutedRoutedEventArgs e)
        {
            var ctrl = e.Parameter as InlineRuleVM;

            if (ctrl != null)
            {
                // A rule with a filter already exists and is edited; one without is added for the
                // editor's node through the advanced dialog, owned by the popup's parent.
                if (ctrl.Rule?.Filter != null)
                {
                    DefaultCommands.Edit(this, ctrl.Rule);
                }
                else if(ViewModel.Node != null)
                {
                    DefaultCommands.AddRule(Popup.Parent as UIElement, ViewModel.Node, ctrl.Rule, null);
                }
            }
        }

        private void BtnOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var ctrl = sender as FrameworkElement;

            if(ctrl != null)
            {
                var rule = ctrl.DataContext as InlineRuleVM;

                if(rule != null)
                {
                    // An invalid entry returns early and leaves the popup open.
                    if (rule.HasError)
                    {
                        return;
                    }

                    rule.SaveRule();
                }
            }
            
            Popup.IsOpen = false;
        }
    }
}
