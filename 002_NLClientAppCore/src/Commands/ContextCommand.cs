/*
 * Defines context-menu commands that turn a menu target (one object or a collection) into typed
 * arguments for delegates supplied at construction. ContextMenuCommand adapts any ContextCommand
 * to WPF's ICommand by fixing the sender and target when it is built, so the parameter WPF passes
 * is ignored. The generic subclasses differ in how they pull targets out. MultiContextCommand
 * passes every T found, SelectionContextCommand passes a de-duplicated list after unwrapping
 * view-model nodes, and SingleContextCommand passes only the first T. SubmenuContextCommand holds
 * child commands and derives its applicability, executability and license updates from them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using NetLimiter.Service;

namespace NLClientApp.Core.Commands
{
    /// <summary>
    /// Bridges a ContextCommand to WPF binding; CanExecute and Execute forward the stored target
    /// and sender instead of their parameter argument.
    /// </summary>
    public class ContextMenuCommand : System.Windows.Input.ICommand
    {
        private ContextCommand _command;
        private UIElement _sender;
        private object _target;

        public ContextCommand Command
        {
            get
            {
                return _command;
            }
        }

        public ContextMenuCommand(UIElement sender, object target, ContextCommand command)
        {
            // Only command is checked; sender and target may be null and are passed through
            // unchanged.
            if (command == null)
                throw new ArgumentNullException("command");

            _command = command;
            _sender = sender;
            _target = target;
        }

        public bool CanExecute(object parameter)
        {
            return _command.CanExecute(_target);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            _command.Execute(_sender, _target);
        }
    }

    /// <summary>
    /// Name and description switch between the single and multi delegates depending on how many T
    /// items the parameter holds, while the action and predicate always receive the whole filtered
    /// sequence.
    /// </summary>
    public class MultiContextCommand<T> : ContextCommand
    {
        private Predicate<IEnumerable<T>> _canExecute;
        private Action<UIElement, IEnumerable<T>> _action;
        private Func<T, string> _singleName;
        private Func<string> _multiName;
        private Func<T, string> _singleDesc;
        private Func<string> _multiDesc;

        public override string GetName(object parameter)
        {
            T first;

            // For a reference-type T, an empty or one-item target counts as single, and with an
            // empty target first is default(T), which singleName then receives. A list of two T
            // items picks _multiName instead.
            if (!IsSingleTarget(parameter, out first))
                return _multiName();
            else
                return _singleName(first);
        }

        public override string GetDescription(object parameter)
        {
            T first;

            if (!IsSingleTarget(parameter, out first))
                return _multiDesc();
            else
                return _singleDesc(first);
        }

        public override bool CanExecute(object parameter)
        {
            // A null predicate makes the command executable even when no T items are found.
            return _canExecute == null || _canExecute(GetTarget(parameter));
        }

        public override void Execute(UIElement sender, object parameter)
        {
            _action(sender, GetTarget(parameter));
        }

        /// <summary>
        /// Lazy iterator: an enumerable parameter yields its T elements and drops the rest, a lone
        /// T yields itself, and anything else, including null, yields nothing. Each enumeration by
        /// a caller re-runs this.
        /// </summary>
        private IEnumerable<T> GetTarget(object parameter)
        {
            var enu = parameter as System.Collections.IEnumerable;

            if (enu != null)
            {
                foreach (var x in enu.OfType<T>())
                    yield return x;
            }
            else if (parameter is T)
                yield return (T)parameter;
        }

        private bool IsSingleTarget(object parameter, out T first)
        {
            first = default(T);
            // GetTarget is an iterator, so target is never null here; it is enumerated twice
            // below.
            var target = GetTarget(parameter);

            if (target == null)
                return false;

            first = target.FirstOrDefault();
            // Looks for a second element; finding none (null) marks the target as single.
            return target.Skip(1).FirstOrDefault() == null;
        }

        public MultiContextCommand(string id, ContextCommandGroup group, Func<T, string> singleName, Func<T, string> singleDescription, Func<string> multiName, Func<string> multiDescription, Action<UIElement, IEnumerable<T>> action, Predicate<IEnumerable<T>> canExecute = null, Predicate<NLLicense> checkLicense = null) : base(id, group)
        {
            _canExecute = canExecute;
            _action = action;
            _singleName = singleName;
            _multiName = multiName;
            _singleDesc = singleDescription;
            _multiDesc = multiDescription;
            this.CheckLicense = checkLicense;
        }

        public override Type GetTargetType()
        {
            return typeof(T);
        }
    }

    /// <summary>
    /// Every handler receives a non-empty, de-duplicated IList&lt;T&gt;; an empty selection makes
    /// the command inapplicable and non-executable, and Execute does nothing.
    /// </summary>
    public class SelectionContextCommand<T> : ContextCommand where T : class
    {
        private string _name;
        private string _desc;
        private Action<UIElement, IList<T>> _action;
        private Predicate<IList<T>> _canExecute;

        public override string GetName(object parameter)
        {
            return _name;
        }

        public override string GetDescription(object parameter)
        {
            return _desc;
        }

        public override bool IsApplicable(object target)
        {
            return GetItems(target).Count > 0;
        }

        public override bool CanExecute(object parameter)
        {
            var items = GetItems(parameter);

            return items.Count > 0 && (_canExecute == null || _canExecute(items));
        }

        public override void Execute(UIElement sender, object parameter)
        {
            var items = GetItems(parameter);

            if (items.Count > 0)
                _action(sender, items);
        }

        public static IList<T> GetItems(object target)
        {
            // A non-enumerable target is wrapped in a one-element array, and OfType<object> then
            // drops nulls, so a null target gives an empty list. Distinct uses default equality,
            // so the same object reached through two nodes appears once.
            return (target as System.Collections.IEnumerable ?? new[] { target })
                .OfType<object>()
                .Select(x => GetItem(x)).Where(x => x != null)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Checks in order: the item itself, then the ActivityNode's Node (or the item), then that
        /// node's Filter when it is an NLFltNodeVM. An ActivityNode wrapping an NLFltNodeVM whose
        /// Filter is a T returns that Filter.
        /// </summary>
        private static T GetItem(object item)
        {
            // item is instance of T
            if (item is T xi)
                return xi;

            // item is ActivityNode and nested object is T
            var activityNode = item as NLClientApp.Core.ViewModels.ActivityNode;

            // otherwise use the item itself
            object node = activityNode != null ? activityNode.Node : item;

            if (node is T xn)
                return xn;

            if ((node as NLClientApp.Core.ViewModels.NLFltNodeVM)?.Filter is T xf)
                return xf;

            return null;
        }

        public SelectionContextCommand(string id, ContextCommandGroup group, string name, string description, Action<UIElement, IList<T>> action, Predicate<IList<T>> canExecute = null, Predicate<NLLicense> checkLicense = null) : base(id, group)
        {
            _name = name;
            _desc = description;
            _action = action;
            _canExecute = canExecute;
            this.CheckLicense = checkLicense;
        }

        public override Type GetTargetType()
        {
            return typeof(T);
        }
    }

    public class SingleContextCommand<T> : ContextCommand
    {
        private Predicate<T> _canExecute;
        private Action<UIElement, T> _action;
        private string _name;
        private string _desc;

        public override string GetName(object parameter)
        {
            return _name;
        }

        public override string GetDescription(object parameter)
        {
            return _desc;
        }

        public string Name {
            get
            {
                return _name;
            }
        }

        public string Description
        {
            get
            {
                return _desc;
            }
        }
        public override bool CanExecute(object parameter)
        {
            var target = GetTarget(parameter);

            // A missing target makes the command non-executable before the predicate is consulted.
            if (target == null)
                return false;

            return _canExecute == null || _canExecute(target);
        }

        public override void Execute(UIElement sender, object parameter)
        {
            var target = GetTarget(parameter);

            if (target != null)
                _action(sender, target);
        }

        /// <summary>
        /// From an enumerable only the first T is taken and later items are ignored; a non-T,
        /// non-enumerable parameter leaves default(T).
        /// </summary>
        private T GetTarget(object parameter)
        {
            T target = default(T);

            var enu = parameter as System.Collections.IEnumerable;

            if (enu != null)
                target = enu.OfType<T>().FirstOrDefault();
            else if (parameter is T)
                target = (T)parameter;

            return target;
        }
        
        public SingleContextCommand(string id, ContextCommandGroup group, string name, string description, Action<UIElement, T> action, Predicate<T> canExecute = null, Predicate<NLLicense> checkLicense = null) : base(id, group)
        {
            _canExecute = canExecute;
            _action = action;
            _name = name;
            _desc = description;
            this.CheckLicense = checkLicense;
        }

        public override Type GetTargetType()
        {
            return typeof(T);
        }
    }

    /// <summary>
    /// Groups child commands under one entry; it has no action of its own and its state is derived
    /// from the children.
    /// </summary>
    public class SubmenuContextCommand : ContextCommand
    {
        private string _name;
        private string _desc;
        private List<ContextCommand> _subCommands;

        public override IEnumerable<ContextCommand> SubCommands
        {
            get
            {
                return _subCommands;
            }
        }

        public override string GetName(object parameter)
        {
            return _name;
        }

        public override string GetDescription(object parameter)
        {
            return _desc;
        }

        public override bool IsApplicable(object target)
        {
            // Applicable when at least one child is, so a submenu with no children is never
            // applicable.
            return _subCommands.Any(x => x.IsApplicable(target));
        }

        public override bool CanExecute(object parameter)
        {
            // Executable only if some child is applicable, supported and executable for the same
            // parameter.
            return _subCommands.Any(x =>
                x.IsApplicable(parameter) &&
                x.IsSupported &&
                x.CanExecute(parameter));
        }

        public override void Execute(UIElement sender, object parameter)
        {
            // Does nothing; only the sub-commands carry actions.
            return;
        }

        public override void OnLicenseChanged(NLLicense lic)
        {
            // Base handling runs first, then each child gets the same license, so nested submenus
            // pass it down recursively.
            base.OnLicenseChanged(lic);

            foreach (var c in _subCommands)
                c.OnLicenseChanged(lic);
        }

        public SubmenuContextCommand(string id, ContextCommandGroup group, string name, string description, IEnumerable<ContextCommand> subCommands, Predicate<NLLicense> checkLicense = null) : base(id, group)
        {
            if (subCommands == null)
                throw new ArgumentNullException("subCommands");

            _name = name;
            _desc = description;
            // ToList copies the sequence, so later changes to the caller's collection do not alter
            // the children.
            _subCommands = subCommands.ToList();
            CheckLicense = checkLicense;
        }

        public override Type GetTargetType()
        {
            return typeof(object);
        }
    }
}
