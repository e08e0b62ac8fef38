using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace NLClientApp.Core
{
    /// <summary>
    /// Base class of all ViewModels (used for implementing the INotifyPropertyChanged interface)
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            this.PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Skips the notification when the value is equal by object.Equals, and returns whether the
        /// field changed.
        /// </summary>
        public bool SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(property, value))
                return false;

            property = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Same, with the property named by an expression such as () => Rules.
        /// </summary>
        public bool SetProperty<T>(ref T property, T value, Expression<Func<T>> propertyExpression)
        {
            return SetProperty(ref property, value, ((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }

}
