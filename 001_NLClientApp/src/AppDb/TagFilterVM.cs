namespace NLClientApp.AppDb
{
    /// <summary>
    /// A tag filter the AppDb updater offers to create: TotalCount is how many shown rows have
    /// the tag moved over, Selected whether the filter is created on save.
    /// </summary>
    public class TagFilterVM : UpdateTagVM
    {
        int _totalCount;
        bool _selected;

        public int TotalCount
        {
            get { return _totalCount; }
            set { SetProperty(ref _totalCount, value); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
    }
}
