/*
 * Round-trips NLSettings through a file in a temp directory made for each test. Values, including
 * a nested GeneralSettings, are stored with SetValue, written with Save and read back with the
 * static Load. The second test expects Load to prefer a file named after the target plus .tmp when
 * one is left beside it.
 */
using NLClientApp.Core;
using NLClientApp.Core.Settings;
using System;
using System.IO;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// Settings files go to a temp folder of their own, never to the user's settings folder.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name gives each test instance its own directory, which Dispose
        /// deletes together with its contents.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "nlsettings-" + Guid.NewGuid().ToString("N"));
        readonly string _path;

        public SettingsTests()
        {
            Directory.CreateDirectory(_dir);
            _path = Path.Combine(_dir, "settings.serialized");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void SaveThenLoad_GivesBackTheValues()
        {
            var general = new GeneralSettings { LangId = "de-DE", FirstDayOfMonth = 15 };
            general.SetUnits(ByteUnitsSource.Custom, ByteUnits.Mbit);
            general.AddPathToHidden(@"C:\apps\a.exe");
            var settings = new NLSettings();
            settings.SetValue("Count", 7);
            settings.SetValue(nameof(GeneralSettings), general);

            settings.Save(_path);
            var loaded = NLSettings.Load(_path);

            Assert.Equal(7, loaded.GetValue<int>("Count"));
            var g = loaded.GetValue<GeneralSettings>(nameof(GeneralSettings));
            Assert.Equal("de-DE", g.LangId);
            Assert.Equal(15, g.FirstDayOfMonth);
            Assert.Equal(ByteUnitsSource.Custom, g.ByteUnitsSource);
            Assert.Equal(ByteUnits.Mbit, g.ByteUnits);
            // The hidden-path lookup with different letter case still succeeds, so paths are
            // compared ignoring case. After a normal Save, no .tmp file may remain beside the
            // target.
            Assert.True(g.IsPathInHidden(@"c:\APPS\a.exe"));
            Assert.False(File.Exists(_path + ".tmp"));
        }

        [Fact]
        public void Load_ReadsALeftoverTmpFileFirst()
        {
            var saved = new NLSettings();
            saved.SetValue("Value", "saved");
            saved.Save(_path);
            // The leftover is made by saving to a side path and renaming it to .tmp, so it holds a
            // complete settings file. Load is expected to return its value instead of the one in
            // the saved file.
            var unfinished = new NLSettings();
            unfinished.SetValue("Value", "tmp");
            unfinished.Save(_path + ".part");
            File.Move(_path + ".part", _path + ".tmp");

            Assert.Equal("tmp", NLSettings.Load(_path).GetValue<string>("Value"));
        }

    }
}
