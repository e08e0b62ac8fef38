using NLClientApp.Core.Settings;
using NLClientApp.Tabs;
using System;
using System.IO;
using Xunit;

namespace NLClientApp.Tests
{
    public class TabsTests : IDisposable
    {
        readonly string _path = Path.Combine(Path.GetTempPath(), "nltabs-" + Guid.NewGuid().ToString("N") + ".serialized");

        public void Dispose()
        {
            File.Delete(_path);
        }

        /// <summary>
        /// The tabs settings, with their map of tabbed panels, are stored with the other settings.
        /// </summary>
        [Fact]
        public void TabsSettings_AreSavedAndLoadedWithTheSettings()
        {
            var tabs = TabsSettings.Default;
            tabs.SelectedTabIndex = 3;
            var settings = new NLSettings();
            settings.SetValue("TabsSettings", tabs);

            settings.Save(_path);
            var loaded = NLSettings.Load(_path).GetValue<TabsSettings>("TabsSettings");

            Assert.NotSame(tabs, loaded);
            Assert.Equal(3, loaded.SelectedTabIndex);
        }
    }
}
