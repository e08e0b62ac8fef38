/*
 * Shows one application in the activity tree. The constructor resolves the model's app id to an
 * AppVM through the loader's client. The node watches that AppVM's property changes to refresh its
 * file description and icon, and it forwards the model's Updated flags to OnUpdated. OnRemoved
 * stops watching the AppVM. The node builds and matches app filters by its app id and orders
 * itself against other app nodes by the chosen kind of name.
 */
using System;
using System.ComponentModel;

using NetLimiter.Service;
using System.Drawing;

namespace NLClientApp.Core.ViewModels
{
    public class NLAppNodeVM : NLNodeVM, INodeWithApp
    {
        AppVM _app;

        ~NLAppNodeVM()
        {
        }

        public ApplicationNode AppNode
        {
            get
            {
                return (ApplicationNode)_model;
            }
        }

        /// <summary>
        /// On a swap the handler is detached from the old app before it is attached to the new one,
        /// so only the current app drives refreshes; both steps skip a null app. The copied
        /// properties are then recomputed from the new app.
        /// </summary>
        public AppVM App
        {
            get
            {
                return _app;
            }
            set
            {
                if(_app != value)
                {
                    AttachAppPropertyChanged(false);
                    _app = value;
                    AttachAppPropertyChanged(true);
                    InitProps();
                }
            }
        }

        void AttachAppPropertyChanged(bool attach)
        {
            if (_app != null)
            {
                if (attach)
                    _app.PropertyChanged += _app_PropertyChanged;
                else
                    _app.PropertyChanged -= _app_PropertyChanged;
            }
        }

        private void _app_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InitProps();
        }

        /// <summary>
        /// Recomputes the values copied from the app; runs on each app swap and on every property
        /// change of the app.
        /// </summary>
        private void InitProps()
        {
            this.InitFileDescription();
            this.Icon = this.App?.Icon;
        }

            

        /// <summary>
        /// Subscribes to model updates and sets App before Init, so FileDescription and Icon
        /// already hold values when Init runs.
        /// </summary>
        public NLAppNodeVM(ActivityLoader loader, ApplicationNode model) : base(loader, model)
        {
            model.Updated += model_Updated;
            this.App = this.Loader.Client.GetAppInfo(this.AppNode.AppId);
            this.Init();
        }

        /// <summary>
        /// Detaches only the app handler; the App reference stays in place.
        /// </summary>
        internal override void OnRemoved()
        {
            AttachAppPropertyChanged(false);
        }

        private void model_Updated(object sender, ApplicationNodeEventArgs e)
        {
            OnUpdated( e.Flags );
        }

        /// <summary>
        /// The shown name depends on the loader's current AppNameType.
        /// </summary>
        public override string Name
        {
            get
            {
                return App.GetAppName(Loader.AppNameType);
            }
        }
        
        string _fileDesc;
        public string FileDescription
        {
            get
            {
                return _fileDesc;
            }
            set
            {
                this.SetProperty(ref _fileDesc, value);
            }
        }

        private void InitFileDescription()
        {
            FileDescription = App.Name;
        }

        object _icon;
        public override object Icon
        {
            get
            {
                return _icon;
            }
            protected set
            {
                this.SetProperty(ref _icon, value);
            }
        }

        /// <summary>
        /// Prefers the app's file name and falls back to the path stored on the node when no app
        /// was resolved.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_app != null)
                    return _app.FileName;

                return AppNode.FilePath;
            }
        }
        

        public override bool HasFilter(FilterVM flt)
        {
            return flt.IsAppFilter(this.AppNode.AppId);
        }

        /// <summary>
        /// The client builds the filter for this app; a result with no name takes the file
        /// description as its name.
        /// </summary>
        public override FilterVM CreateNodeFilter()
        {
            var result = this.Loader.Client.CreateAppFilter(AppNode.AppId);
            
            if(string.IsNullOrEmpty(result.Name))
                result.Name = FileDescription;

            return result;
        }        

        /// <summary>
        /// Unlike FilterVM, which returns itself, this exposes the app view model, or null when
        /// none was resolved.
        /// </summary>
        public object InfoNode
        {
            get
            {
                return _app;
            }
        }

        public AppId AppId
        {
            get
            {
                return this.AppNode.AppId;
            }
        }

        public string AppPath
        {
            get
            {
                return _app?.AppPath ?? this.AppNode.FilePath;
            }
        }

        /// <summary>
        /// Falls back to FileName, which in turn falls back to the node's path when no app exists.
        /// </summary>
        public string AppName
        {
            get
            {
                return _app?.AppName ?? this.FileName;
            }
        }

        /// <summary>
        /// Two app nodes under Name ordering are compared by the selected name kind. Any other
        /// case goes to the base comparison. The comparison is culture-sensitive, and a null
        /// FileDescription on this node throws.
        /// </summary>
        protected override int CompareTo(NLNodeVM otherNode, NLNodeCompareContext compareContext)
        {
            var appNode = otherNode as NLAppNodeVM;

            if(compareContext.CompareType == NLNodeCompareType.Name && appNode != null)
            {
                switch(compareContext.AppNameType)
                {
                    case AppNameType.FileDesc:
                        return this.FileDescription.CompareTo(appNode.FileDescription);

                    // Paths are compared through FileName, so nodes without a resolved app sort by
                    // their stored path.
                    case AppNameType.FilePath:
                        return FileName.CompareTo(appNode.FileName);
                    // Other name kinds compare Name, which is chosen by Loader.AppNameType rather
                    // than by the context.
                    default:
                        return Name.CompareTo(appNode.Name);
                }
            }

            return base.CompareTo(otherNode, compareContext);
        }
    }
}
