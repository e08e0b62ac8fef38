using NetLimiter.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NLClientApp.Core.Commands
{
    /// <summary>
    /// A command offered in the context menus and tool buttons for a target: one object or a
    /// selection of objects. It applies when the target holds an object of its target type, runs
    /// when CanExecute holds, and is supported when the licence passes CheckLicense.
    /// </summary>
    public abstract class ContextCommand
    {
        NLLicense _license;

        protected ContextCommand(string id, ContextCommandGroup group)
        {
            Id = id;
            Group = group;
        }

        public string Id { get; }

        public ContextCommandGroup Group { get; }

        /// <summary>
        /// Null for a command that needs no licensed feature.
        /// </summary>
        public Predicate<NLLicense> CheckLicense { get; protected set; }

        /// <summary>
        /// A gated command is supported only while a licence is known and passes its check.
        /// </summary>
        public bool IsSupported => CheckLicense == null || (_license != null && CheckLicense(_license));

        /// <summary>
        /// Null for a command that runs itself rather than opening a submenu.
        /// </summary>
        public virtual IEnumerable<ContextCommand> SubCommands => null;

        public abstract string GetName(object parameter);

        public abstract string GetDescription(object parameter);

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(UIElement sender, object parameter);

        public abstract Type GetTargetType();

        /// <summary>
        /// A collection target applies when one of its items is of the target type, any other
        /// target when it is of that type itself.
        /// </summary>
        public virtual bool IsApplicable(object target)
        {
            var type = GetTargetType();

            if (target is IEnumerable items && !(target is string))
                return items.OfType<object>().Any(x => type.IsInstanceOfType(x));

            return type.IsInstanceOfType(target);
        }

        /// <summary>
        /// Called with the active client's licence, or null when there is none.
        /// </summary>
        public virtual void OnLicenseChanged(NLLicense lic)
        {
            _license = lic;
        }
    }
}
