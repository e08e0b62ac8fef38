/*
 * Names a connection's type for display in one of three styles: fixed English words, localized
 * strings, or the names set on the converter's properties. Its input is either a connection node
 * view model, whose forwarding flag is read from the model's grandparent, or a bare
 * ConnectionType. In the Basic and Verbose styles a forwarded connection is named Forward instead
 * of by its type.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace NLClientApp.Core.MarkupExtensions
{
    public class CnnTypeToString : IValueConverter
    {
        public CnnTypeNameStyle Style { get; set; }

        #region Custom names
        /// <summary>
        /// Read only by the Custom style; the Basic style returns its own fixed words even when
        /// these are changed.
        /// </summary>
        public string ValueAccept { get; set; } = "Accept";
        public string ValueConnect { get; set; } = "Connect";
        public string ValueListen { get; set; } = "Listen";
        #endregion
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ConnectionType type = ConnectionType.Unknown;
            bool isForward = false;

            if (value is ViewModels.NLCnnNodeVM nodeVM)
            {
                type = nodeVM.CnnType;
                // Each step is null-conditional, so a node without a model or without both
                // ancestors counts as not forwarded.
                isForward = nodeVM?.Model?.Parent?.Parent?.IsForward == true;
            }
            else if (value is ConnectionType cnnType)
            {
                type = cnnType;
            }
            
            switch (this.Style)
            {
                case CnnTypeNameStyle.Basic:
                    {if (isForward)
                            return "Forward";
                        switch (type)
                        {
                            case ConnectionType.Incoming:
                                return "Accept";
                            case ConnectionType.Outgoing:
                                return "Connect";
                            case ConnectionType.Listen:
                                return "Listen";
                        }}
                    break;
                case CnnTypeNameStyle.Verbose:
                    {if (isForward)
                            return LangExtension.GetString("ConnectionTypeForward");
                        switch (type)
                        {
                            case ConnectionType.Incoming:
                                return LangExtension.GetString("ConnectionTypeIncoming");
                            case ConnectionType.Outgoing:
                                return LangExtension.GetString("ConnectionTypeOutgoing");
                            case ConnectionType.Listen:
                                return LangExtension.GetString("ConnectionTypeListen");
                        }}
                    break;
                // Custom does not check isForward, so a forwarded node gets the custom name of its
                // underlying type.
                case CnnTypeNameStyle.Custom:
                    {switch (type)
                        {
                            case ConnectionType.Incoming:
                                return this.ValueAccept;
                            case ConnectionType.Outgoing:
                                return this.ValueConnect;
                            case ConnectionType.Listen:
                                return this.ValueListen;
                        }}
                    break;
            }

            // Reached for ConnectionType.Unknown and other unlisted types, for inputs of any other
            // type, and for a Style value outside the three cases.
            return $"Unknownn";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
