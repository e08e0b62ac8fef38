/*
 * Turns a content key into layout content by treating it as a plugin id and looking it up among
 * the current view model's plugin registrations.
 */
using Locktime.Wpf.Controls;
using NLClientApp.Core.ViewModels;
using System.Linq;

namespace NLClientApp.MainWindow
{
    class LayoutContnentHandler : IContentHandler
    {
        public IContentObject Create(object content)
        {
            var pluginId = content as string;
            if (pluginId != null)
            {
                var plgReg = NLClientVM.Current.PluginRegistrations.FirstOrDefault(x => x.Id == pluginId);

                if (plgReg != null)
                {
                    return new LayoutContentObject(plgReg);
                }
            }

            // Content that is not a string, or an id with no registration, yields null.
            return null;
        }
    }
}
