/*
 * Popup wrapper that hosts the inline rule editor under a target element and reports edits through
 * RuleChange. Opening a popup first finishes any earlier session. While the popup is open, the
 * target ignores hit testing. On close, a toggle-button target is unchecked, hit testing is
 * restored, the target reference is dropped, and the editor's Result, if any, is raised as
 * RuleChange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NLClientApp.Modules.InlineRuleEditor
{
    public partial class InlineRuleEditorPopup : UserControl
    {
        public event EventHandler<InlineRuleEditorEventArgs> RuleChange;

        public InlineRuleEditorPopup()
        {
            this.InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The handlers are attached in OnInitialized, after InitializeComponent has created
            // the Popup.
            this.Popup.Opened += Popup_Opened;
            this.Popup.Closed += Popup_Closed;
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            if (this.Popup.PlacementTarget != null)
            {
                this.Popup.PlacementTarget.IsHitTestVisible = false;
            }
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            OnRulePopupClosed();
        }

        private void OnRulePopupClosed()
        {
            // A ToggleButton is also a UIElement, so both branches run for it: the button is
            // unchecked and also made hit-testable again.
            if (this.Popup?.PlacementTarget is ToggleButton btn)
            {
                btn.IsChecked = false;
            }

            if (this.Popup?.PlacementTarget is UIElement pt)
            {
                pt.IsHitTestVisible = true;
                // Dropping the target makes a second call a no-op, so the Open method's own call
                // does not raise RuleChange again for a popup whose Closed event was already
                // handled.
                this.Popup.PlacementTarget = null;

                if (Editor.ViewModel.Result != null)
                {
                    RuleChange?.Invoke(this, Editor.ViewModel.Result);
                }
            }
        }

        public void Open(UIElement placementTarget, bool saveOnClose = true)
        {
            // Finishes any earlier session first, so its pending change is reported before the
            // target is replaced.
            OnRulePopupClosed();

            this.Popup.PlacementTarget = placementTarget;
            this.Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.Popup.IsOpen = true;
            this.Editor.ViewModel.SaveOnClose = saveOnClose;
        }

        public void Open(UIElement placementTarget, RuleTable.RuleTableCell cell, bool saveOnClose = true, Core.ViewModels.QuotaRuleVM parentQuota = null)
        {
            if (cell == null)
            {
                throw new ArgumentNullException();
            }

            // An empty cell starts a new rule of the row's type and direction on the row's node. A
            // filled cell edits its existing rule on that rule's filter.
            if (cell.Rule == null)
            {
                this.Editor.Init(cell.Row.Node, parentQuota);
                this.Editor.ViewModel.AddRule(cell.Row.RuleType, cell.Dir);
            }
            else
            {
                this.Editor.Init(cell.Rule.Filter, parentQuota);
                this.Editor.ViewModel.AddRule(cell.Rule, true);
            }

            // The row's target weight is copied before opening, so SaveRule can fall back to it
            // when the weight is left at 0.
            this.Editor.ViewModel.TargetWeight = cell.Row.TargetWeight;
            Open(placementTarget, saveOnClose);
        }
    }
}
