/*
 * Groups an options page's editable values: RegisterValue adds each one to a list, any value
 * change raises the page's ValueChanged, and Save makes every value commit itself.
 */
using System;
using System.Collections.Generic;

namespace NLClientApp.Core.Options
{
    public abstract class OptionsPageVM
    {
        private List<OptionsValueBase> _values = new List<OptionsValueBase>();

        public virtual void Save()
        {
            foreach (OptionsValueBase value in _values)
            {
                value.Save();
            }
        }

        public virtual bool HasChange
        {
            get => _values.Exists(x => x.HasChange);
        }
        public virtual void OnPriorSaved()
        {
        }

        public virtual void OnAfterSaved()
        {
        }

        /// <summary>
        /// The initial value becomes both the baseline and the current value, so HasChange stays
        /// false until Value is set to something different.
        /// </summary>
        public OptionsValue<T> RegisterValue<T>(T value, Action<T> save = null) where T : IComparable
        {
            OptionsValue<T> val = new OptionsValue<T>(this, value, save);
            _values.Add(val);
            return val;
        }

        public event EventHandler ValueChanged;
        public void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
