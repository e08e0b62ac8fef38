using NLClientApp.Core;

namespace NLClientApp.AppDb
{
    /// <summary>
    /// A tag in the AppDb updater: one the app already has, or one offered from the database.
    /// IsNotExisting marks a tag the app does not have yet (not saved to the service).
    /// </summary>
    public class UpdateTagVM : ViewModel
    {
        string _tagName;
        string _tagDescription;
        bool _isNotExisting;

        public string TagName
        {
            get { return _tagName; }
            set { SetProperty(ref _tagName, value); }
        }

        public string TagDescription
        {
            get { return _tagDescription; }
            set { SetProperty(ref _tagDescription, value); }
        }

        public bool IsNotExisting
        {
            get { return _isNotExisting; }
            set { SetProperty(ref _isNotExisting, value); }
        }
    }
}
