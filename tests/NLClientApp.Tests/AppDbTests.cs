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
            var path = Path.Combine(Path.DirectorySeparatorChar + "apps", folder, file);
            return AppVM.Create(null, new AppInfo(new AppId(path)) { Tags = tags.ToList() });
        }

        [Fact]
        public void AppAddedTwice_IsFoundForTheLocalAppOfTheSameFolderOnly_WithItsTagsOnce()
        {
            Assert.Null(AppDatabase.Load(_db));
            var entry = AppDatabase.AppVM2AdApp(App("Tool", "tool.exe", "work", "net"));
            entry.App.UserId = AppDatabase.GetUserIdFromString("tester");

            AppDatabase.AddAppToDb(_db, entry);
            AppDatabase.AddAppToDb(_db, AppDatabase.AppVM2AdApp(App("Tool", "tool.exe", "work", "net")));

            var local = new ObservableCollection<AppVM> { App("Other", "tool.exe"), App("Tool", "tool.exe") };
            var pair = AppDatabase.GetAppDbToLocalAppListUpdateList(_db, local).Single();
            Assert.Same(local[1], pair.AppInNL);
            Assert.Equal("Tool", pair.AppInDb.PathFragment);
            Assert.Equal(new[] { "net", "work" }, pair.Tags.Select(x => x.Name).OrderBy(x => x));
            Assert.Single(AppDatabase.Load(_db));
        }

        [Fact]
        public void DeleteTag_RemovesItsLinks_AndRefusesAnUnsavedTag()
        {
            AppDatabase.AddAppToDb(_db, AppDatabase.AppVM2AdApp(App("Tool", "tool.exe", "work", "net")));
            var work = AppDatabase.GetAllTags(_db).Select(x => x.Item1).Single(x => x.Name == "work");

            Assert.False(AppDatabase.DeleteTag(_db, new AdTag { Name = "net" }));
            Assert.True(AppDatabase.DeleteTag(_db, work));

            var app = AppDatabase.Load(_db).Single();
            Assert.Equal(new[] { "net" }, app.Tags.Select(x => x.Name));
        }
    }

    /// <summary>
    /// TagTools through the client view model over the service stand-in. Its filter lookups
    /// (DoesFilterForTagExist, GetTagListFromFilters) build filter function view models, whose
    /// names come from LangExtension (System.Xaml), which the test host can't load.
    /// </summary>
    public class TagToolsTests : IDisposable
    {
        readonly NLClient _client = new NLClient();
        readonly NLClientVM _cli;

        public TagToolsTests()
        {
            _client.Connect("localhost", 4045, null, null);
            _cli = new NLClientVM(_client);
        }

        public void Dispose()
        {
            _client.Close();
        }

        static Filter TagFilter(string name, params string[] tags)
        {
            var flt = new Filter(name);
            foreach (var tag in tags)
                flt.Functions.Add(new FFTagEqual(tag));
            return flt;
        }

        [Fact]
        public void TagsToRemoveOnFilterDelete_AreTheOnesNoOtherFilterUses()
        {
            var games = _client.AddFilter(TagFilter("Games", "games", "fun", "fun"));
            _client.AddFilter(TagFilter("Fun", "fun"));
            var plain = _client.AddFilter(new Filter("Plain"));

            var gamesVM = _cli.Filters.Single(x => x.Model.Id == games.Id);
            var plainVM = _cli.Filters.Single(x => x.Model.Id == plain.Id);

            Assert.Equal(new List<string> { "games" }, TagTools.TagTools.GetTagListToRemoveUponFilterDelete(gamesVM, _cli));
            Assert.Null(TagTools.TagTools.GetTagListToRemoveUponFilterDelete(plainVM, _cli));
        }

        [Fact]
        public void UpdateTagsToApp_RefusesAnAppTheServiceDoesNotKnow()
        {
            var appId = new AppId(Path.Combine(Path.GetTempPath(), "unknown.exe"));

            Assert.False(TagTools.TagTools.UpdateTagsToApp(appId, new List<string> { "work" }, false, _cli));
            Assert.Null(_client.GetAppInfo(appId));
            Assert.DoesNotContain(_client.Filters, x => x.Name == "work");
        }
    }
}
