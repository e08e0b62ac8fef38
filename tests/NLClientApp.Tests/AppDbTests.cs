/*
 * Each test writes app entries to a fresh database file in a temp folder of its own and checks
 * what reading it back returns. The constructor makes the folder and names the file without
 * creating it; Dispose deletes the folder with everything in it. Entries are built from AppVM
 * objects whose paths lie under a rooted "apps" folder, so one file name can sit in several
 * folders.
 */
using NetLimiter.Service;
using NLClientApp.AppDb;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// The app database is a LiteDB file in a temp folder of the test's own. Paths are built with
    /// this system's separator, as AppDatabase splits them with it.
    /// </summary>
    public class AppDbTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits without hyphens; xUnit makes a new instance for
        /// each test, so no two tests share a folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "nlappdb-" + Guid.NewGuid().ToString("N"));
        readonly string _db;

        public AppDbTests()
        {
            Directory.CreateDirectory(_dir);
            _db = Path.Combine(_dir, "apps.db");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static AppVM App(string folder, string file, params string[] tags)
        {
            // The leading separator makes the path rooted: App("Tool", "tool.exe") gives
            // "/apps/Tool/tool.exe" where the separator is '/'.
            var path = Path.Combine(Path.DirectorySeparatorChar + "apps", folder, file);
            return AppVM.Create(null, new AppInfo(new AppId(path)) { Tags = tags.ToList() });
        }

        [Fact]
        public void AppAddedTwice_IsFoundForTheLocalAppOfTheSameFolderOnly_WithItsTagsOnce()
        {
            // Before anything is added, Load returns null for the file that does not exist yet.
            Assert.Null(AppDatabase.Load(_db));
            var entry = AppDatabase.AppVM2AdApp(App("Tool", "tool.exe", "work", "net"));
            entry.App.UserId = AppDatabase.GetUserIdFromString("tester");

            AppDatabase.AddAppToDb(_db, entry);
            // The same path and tags are added a second time, without a user id; the Single check
            // below expects one stored entry.
            AppDatabase.AddAppToDb(_db, AppDatabase.AppVM2AdApp(App("Tool", "tool.exe", "work", "net")));

            // Both local apps are named tool.exe, and only the one in folder Tool is paired, so
            // the match depends on the folder as well as the file name.
            var local = new ObservableCollection<AppVM> { App("Other", "tool.exe"), App("Tool", "tool.exe") };
            var pair = AppDatabase.GetAppDbToLocalAppListUpdateList(_db, local).Single();
            Assert.Same(local[1], pair.AppInNL);
            Assert.Equal("Tool", pair.AppInDb.PathFragment);
            // Tags are sorted before comparing, so their stored order does not matter; each shows
            // once though the app was added twice.
            Assert.Equal(new[] { "net", "work" }, pair.Tags.Select(x => x.Name).OrderBy(x => x));
            Assert.Single(AppDatabase.Load(_db));
        }

        [Fact]
        public void EditedTagDescription_IsReadBackFromTheDatabase()
        {
            AppDatabase.AddAppToDb(_db, AppDatabase.AppVM2AdApp(App("Tool", "tool.exe", "work", "net")));
            var work = AppDatabase.GetAllTags(_db).Select(x => x.Item1).Single(x => x.Name == "work");

            work.Description = "office tools";
            AppDatabase.UpdateTagDataInDb(_db, work);

            // The description is checked through a new GetAllTags call rather than through the
            // edited object.
            Assert.Equal("office tools", AppDatabase.GetAllTags(_db, true).Single(x => x.Item1.Name == "work").Item1.Description);
        }
    }
}
