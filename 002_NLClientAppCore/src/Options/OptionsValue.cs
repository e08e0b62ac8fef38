/*
 * Holds one option value together with its original, tracking edits against that baseline through
 * CompareTo and writing them back through an optional callback on Save.
 */
using System;

namespace NLClientApp.Core.Options
{
    public class OptionsValue<T> : OptionsValueBase where T : IComparable
    {
        private T _valueOrig;

        private T _value;
        private Action<T> _save;
        public T Value
        {
            get => _value;
            set
            {
                // Null-aware check: setting a value equal to the current one raises no change
                // notification.
                if (_value == null ? value != null : _value.CompareTo(value) != 0)
                {
                    _value = value;
                    OnChanged();
                }
            }
        }
        public OptionsValue(OptionsPageVM parent, T value, Action<T> save = null) : base(parent)
        {
            Parent = parent;
            _valueOrig = _value = value;
            _save = save;
        }



        public override bool HasChange 
        {
            get
            {
                if (_valueOrig == null)
                    return _value != null;
                else
                    return _valueOrig.CompareTo(_value) != 0; 
            }
        }


        /// <summary>
        /// The baseline moves to the current value even without a callback, so HasChange turns
        /// false after Save.
        /// </summary>
        public override void Save() 
        {
            if (HasChange)
            {
                _save?.Invoke(_value);
                _valueOrig = _value;
            }
        }
    }
}
