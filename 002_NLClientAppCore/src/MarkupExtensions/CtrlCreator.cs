/*
 * Lets a content host be given a plugin registration or a Type instead of an object. Coercion of
 * the Content property replaces either one with a newly created instance, and that instance is
 * what gets displayed.
 */
using NLClientApp.Core.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.MarkupExtensions
{
    public class CtrlCreator : ContentControl
    {
        static CtrlCreator()
        {
            // Overriding Content's metadata for this type runs the coercion on every value given
            // to Content, whether it is set in XAML or through a binding.
            ContentProperty.OverrideMetadata(typeof(CtrlCreator),
                       new FrameworkPropertyMetadata(null,
                           new PropertyChangedCallback(OnContentChanged),
                           new CoerceValueCallback(OnContentCoerce)));
        }

        private static object OnContentCoerce(DependencyObject d, object baseValue)
        {
            return ((CtrlCreator)d).OnContentCoerce(baseValue);
        }


        private object OnContentCoerce(object baseValue)
        {
           if (baseValue is PluginRegistration pr)
            {
                // Each coercion creates a fresh instance, so coercing the same registration again
                // replaces the displayed object.
                return pr.CreateInstance();
            }
            else if (baseValue is Type t && t != null)
            {
                return CreateFromType(t);
            }
            return baseValue;
        }

        public object CreateFromType(Type type)
        {
            if (type != null)
            {
                // An empty type array matches only a public parameterless constructor; without
                // one, the content becomes null.
                var ci = type.GetConstructor(new Type[] { });
                if (ci != null)
                {
                    return ci.Invoke(new object[] { });
                }
            }
            return null;
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CtrlCreator)d).OnContentChanged(e);

        }

        private void OnContentChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnContentChanged(e.OldValue, e.NewValue);
        }
    }
}
