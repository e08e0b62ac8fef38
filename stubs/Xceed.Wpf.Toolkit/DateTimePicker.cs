// Stand-in for the Xceed WPF Toolkit (assembly Xceed.Wpf.Toolkit), which can't be had here;
// written from its callers. A date and time picker: a text box that shows Value in the current
// culture's format and sets Value from what is typed (empty text clears it).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private bool _settingText;

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateTimePicker picker = (DateTimePicker)d;
            if (picker._settingText)
                return;

            DateTime? value = (DateTime?)e.NewValue;
            picker._settingText = true;
            try
            {
                picker.Text = value.HasValue ? value.Value.ToString("G", CultureInfo.CurrentCulture) : string.Empty;
            }
            finally
            {
                picker._settingText = false;
            }
        }

        /// <summary>
        /// Text that does not parse leaves Value as it was.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_settingText)
                return;

            DateTime parsed;
            _settingText = true;
            try
            {
                if (string.IsNullOrWhiteSpace(Text))
                    Value = null;
                else if (DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
                    Value = parsed;
            }
            finally
            {
                _settingText = false;
            }
        }
    }
}
