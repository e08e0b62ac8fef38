/*
 * Wraps a plugin registration as layout content: its id, names and default size are read straight
 * from the registration, and CreateContent builds the plugin instance only when asked.
 */
using Locktime.Wpf.Controls;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;

namespace NLClientApp.MainWindow
{
    internal class LayoutContentObject : IContentObject
    {
        PluginRegistration _plgReg;

        public LayoutContentObject(PluginRegistration plgReg)
        {
            _plgReg = plgReg;
        }

        public string Id { get { return _plgReg.Id; } }
        public string Name { get { return _plgReg.Name; } }
        public string ShortName { get { return _plgReg.ShortName; } }
        /// <summary>
        /// The setters discard what is assigned, so Width and Height always report the
        /// registration's defaults.
        /// </summary>
        public int Width { get { return _plgReg.DefaultWidth; } set { } }
        public int Height { get { return _plgReg.DefaultHeight; } set { } }

        public object CreateContent()
        {
            // With no creator there is nothing to build, so the content is null.
            if (_plgReg.Creator == null)
                return null;

            try
            {
                return _plgReg.CreateInstance();
            }
            catch (Exception e)
            {
                // A failure is handed back as the exception object instead of being thrown, so the
                // caller receives it as the content.
                return e;
            }
        }



    }
}
