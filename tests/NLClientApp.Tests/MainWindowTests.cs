using Locktime.Wpf.Models;
using NetLimiter.Service;
using NetLimiter.Service.Security;
using NLClientApp.Core.ViewModels;
using NLClientApp.MainWindow;
using NLClientApp.Users;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace NLClientApp.Tests
{
    /// <summary>
    /// MainWindowSettings can't be loaded here (its State field is WPF's WindowState), so the layout
    /// profile rules are reached through LayoutProfile, which it calls from Init.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void FirstStart_GivesOneDefaultProfile_FromTheSavedLayoutOrTheDefaultOne()
        {
            var saved = new LayoutModel { ContentModel = new LayoutPaneModel { Modules = "Activity" } };
            var profiles = new List<LayoutProfile>();

            Assert.Equal(0, LayoutProfile.InitList(profiles, saved, 3));
            Assert.Same(saved, profiles.Single().Layout);
            Assert.Equal("Default", profiles[0].Name);

            var fresh = new List<LayoutProfile>();
            LayoutProfile.InitList(fresh, null, 0);
            Assert.Null(fresh.Single().Layout);
            Assert.Equal("Default with chart", fresh[0].Name);
        }

        [Fact]
        public void LaterStarts_KeepTheProfiles_AndAnActiveIndexInsideTheList()
        {
            var profiles = new List<LayoutProfile> { new LayoutProfile { Name = "A" }, new LayoutProfile { Name = "B" } };
            var saved = new LayoutModel();

            Assert.Equal(1, LayoutProfile.InitList(profiles, saved, 1));
            Assert.Equal(0, LayoutProfile.InitList(profiles, saved, 2));
            Assert.Equal(0, LayoutProfile.InitList(profiles, saved, -1));
            Assert.Equal(new[] { "A", "B" }, profiles.Select(x => x.Name));
        }

        /// <summary>
        /// The permissions window's path: the service's table as rows, a right taken away through
        /// the row's check boxes, a user added, the table saved and read again.
        /// </summary>
        [Fact]
        public void Permissions_EditedRowsAreSavedToTheService()
        {
            var model = new NLClient();
            model.Connect("localhost", 0, null, null);
            try
            {
                var client = new NLClientVM(model);
                var rows = client.Model.GetAccessTable().Select(x => new AccessTableRowVM(x)).ToList();
                var me = rows[0];

                me.Rights.Last().IsAllowed = false;
                var added = new AccessTableRowVM(new AccessTableRow { Name = "Guests" });
                added.Rights.First().IsAllowed = true;
                rows.Add(added);
                client.Model.SetAccessTable(rows.Select(x => x.Model));

                var saved = model.GetAccessTable();
                Assert.Equal(Rights.Connect | Rights.Control, saved.Single(x => x.Name == me.Name).Rights);
                Assert.Equal(Rights.Connect, saved.Single(x => x.Name == "Guests").Rights);
            }
            finally
            {
                model.Close();
            }
        }

        /// <summary>
        /// The error box's text: the message of the exception and of each inner one, outermost first.
        /// </summary>
        [Fact]
        public void ErrorText_ListsEachNestedMessage()
        {
            var ex = new System.Exception("Save failed", new System.IO.IOException("Disk full"));

            Assert.Equal("Save failed\nDisk full", Core.UIHelper.ExceptionToString(ex));
        }
    }
}
