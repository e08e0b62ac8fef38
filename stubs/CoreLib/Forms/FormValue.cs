// Stand-in for the maker's CoreLib library (CoreLib.Forms.FormValue/FormValueContainer), which
// can't be had here; written from its callers. Edit values of a form: each keeps its initial
// value, so the form knows whether anything changed, can reset, and saves through actions.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CoreLib.Forms
{
    public class FormValueContainer
    {
        readonly List<IFormValue> _values = new List<IFormValue>();

        /// <summary>
        /// Raised whenever a value of the form changes, is initialized, reset or saved.
        /// </summary>
        public event EventHandler Changed;

        public FormValue<T> Create<T>()
        {
            var value = new FormValue<T>(this);
            _values.Add(value);
            return value;
        }

        /// <summary>
        /// True when any value differs from its initial value.
        /// </summary>
        public bool HasChange
        {
            get
            {
                foreach (var value in _values)
                {
                    if (value.HasChange)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Puts every value back to its initial value.
        /// </summary>
        public void Reset()
        {
            foreach (var value in _values)
                value.Reset();
        }

        /// <summary>
        /// Runs the save actions (of all values when saveAll is true, else only of the changed
        /// ones); the saved values become the new initial values.
        /// </summary>
        public void Save(bool saveAll)
        {
            foreach (var value in _values)
                value.Save(saveAll);
        }

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    internal interface IFormValue
    {
        bool HasChange { get; }
        void Reset();
        void Save(bool saveAll);
    }

    public class FormValue<T> : IFormValue, INotifyPropertyChanged
    {
        readonly FormValueContainer _container;
        T _value;
        T _initValue;
        Action<T> _saveAction;
        Func<T, T> _coerceValue;

        internal FormValue(FormValueContainer container)
        {
            _container = container;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public FormValue<T> WithSaveAction(Action<T> saveAction)
        {
            _saveAction = saveAction;
            return this;
        }

        /// <summary>
        /// The function is given each value set and returns the value to keep; it may set other
        /// values of the form.
        /// </summary>
        public FormValue<T> WithCoerceValue(Func<T, T> coerceValue)
        {
            _coerceValue = coerceValue;
            return this;
        }

        public T Value
        {
            get => _value;
            set
            {
                if (_coerceValue != null)
                    value = _coerceValue(value);
                SetValue(value);
            }
        }

        bool HasChange => !EqualityComparer<T>.Default.Equals(_value, _initValue);

        bool IFormValue.HasChange => HasChange;

        /// <summary>
        /// Sets the initial value and the value, with no coercion.
        /// </summary>
        public void Init(T value)
        {
            _initValue = value;
            SetValue(value, true);
        }

        void IFormValue.Reset()
        {
            SetValue(_initValue);
        }

        void IFormValue.Save(bool saveAll)
        {
            if (saveAll || HasChange)
                _saveAction?.Invoke(_value);
            _initValue = _value;
            _container.OnChanged();
        }

        void SetValue(T value, bool force = false)
        {
            if (!force && EqualityComparer<T>.Default.Equals(_value, value))
                return;
            _value = value;
            OnPropertyChanged(nameof(Value));
            _container.OnChanged();
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
