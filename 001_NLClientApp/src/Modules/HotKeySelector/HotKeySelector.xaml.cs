/*
 * Dialog that captures a keyboard shortcut for a rule and writes it to the rule's
 * AssociatedHotKey. It starts from the rule's current shortcut, if any. The application's own
 * hotkeys are switched off while it is shown and switched back on when it closes. Key presses
 * update the Key and ModifierKeys pair and the Set button. Set stores a new HotKey and Delete
 * removes it; both close the dialog with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NLClientApp.MainWindow;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.Modules.HotKeySelector
{
    public partial class HotKeySelector : Window
    {
        public Key Key { get; set; }
        public ModifierKeys ModifierKeys { get; set; }
        public RuleVM Rule { get; set; }

        public HotKeySelector(RuleVM rule)
        {
            InitializeComponent();
            DataContext = this;
            Rule = rule;
            Loaded += HotKeySelector_Loaded;
            if (rule.AssociatedHotKey != null)
            {
                Key = rule.AssociatedHotKey.Key;
                ModifierKeys = rule.AssociatedHotKey.ModifierKeys;
            }
        }

        /// <summary>
        /// ModifierKeys is a flags enum, so Ctrl+Alt+K is shown as "Alt, Control+K".
        /// </summary>
        private void SetComponents()
        {
            if (Key == Key.None)
            {
                BtnDelete.IsEnabled = false;
            }
            else
            {
                TxtBlock.Text = ModifierKeys.ToString() + "+" + Key.ToString();
                BtnDelete.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hotkeys are switched off only once the window has loaded, and Window_Closed is what
        /// switches them back on.
        /// </summary>
        private void HotKeySelector_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.MainWindow.Current.EnableHotkeys(false);
            SetComponents();
        }

        private void StackPanel_KeyDown(object sender, KeyEventArgs e)
        {
            // Only allow CTRL and CTRL+ALT as modifiers
            if (Keyboard.Modifiers != (ModifierKeys.Control | ModifierKeys.Alt)
                && Keyboard.Modifiers != ModifierKeys.Control
                || (e.Key == Key.LeftAlt || e.Key == Key.LeftCtrl || e.Key == Key.RightAlt ||
                e.Key == Key.RightCtrl || e.Key == Key.LWin || e.Key == Key.RWin || e.Key == Key.LeftShift ||
                e.Key == Key.RightShift))
            {
                // A rejected press clears the captured pair and disables Set, so an invalid
                // shortcut can never be stored.
                Key = Key.None;
                ModifierKeys = ModifierKeys.None;
                BtnSet.IsEnabled = false;
            }
            else
            {
                Key = e.Key;
                ModifierKeys = Keyboard.Modifiers;
                BtnSet.IsEnabled = true;
            }

            SetComponents();
        }

        private void BtnSet_Click(object sender, RoutedEventArgs e)
        {
            // A new HotKey object is assigned rather than the old one being edited, so the rule
            // sees its property being set.
            Rule.AssociatedHotKey = new Core.HotKey
            {
                Key = Key,
                ModifierKeys = ModifierKeys
            };
            DialogResult = true;
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            Key = Key.None;
            ModifierKeys = ModifierKeys.None;
            Rule.AssociatedHotKey = null;
            DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Turning the hot keys on again registers them anew, so a key set or deleted here
            // applies at once.
            MainWindow.MainWindow.Current.EnableHotkeys(true);
        }
    }
}
