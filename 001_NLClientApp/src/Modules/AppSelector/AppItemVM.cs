/*
 * Wraps one application view model as a selectable list entry. Its name and its "file (path)" text
 * are what the search box matches, and an entry with a null AppId is dropped when the lists load.
 */
using NetLimiter.Service;
using NetLimiter.Service.AppList;
using NLClientApp.Core;
using NLClientApp.Core.ViewModels;
using System;
using System.Windows;

namespace NLClientApp.Modules.AppSelector
{
    public class AppItemVM : AppSelectorItemVM
    {
        public AppVM App { get; protected set; }

        public override string Name => App.FileNameOrSvcName;
        public override string DisplayName => App.FileDescription;
        public string Desc { get; protected set; }

        public AppItemVM(AppVM app)
        {
            if (app == null) throw new ArgumentNullException();

            App = app;
            Desc = App.FileName + " (" + App.FilePath + ")";
        }

        public override AppId AppId => App.AppId;

        public override INodeWithFilter NodeWithFilter => App;

        public override void ApplySearchString(string searchString)
        {
            // A match on either string keeps the entry visible. Name can be a service name when
            // the app has no file name.
            IsVisible = IsSearchMatch(Name, searchString) || IsSearchMatch(Desc, searchString);
        }
    }
}
