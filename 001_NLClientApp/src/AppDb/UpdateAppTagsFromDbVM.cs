using System.Collections.ObjectModel;

namespace NLClientApp.AppDb
{
    /// <summary>
    /// One row of the AppDb updater: a local application paired with its database entry, the
    /// database tags it can take and the tags it has.
    /// </summary>
    public class UpdateAppTagsFromDbVM
    {
        public AdAppTagsAppVMPair Model { get; set; }

        public ObservableCollection<UpdateTagVM> AvailableTags { get; set; } = new ObservableCollection<UpdateTagVM>();

        public ObservableCollection<UpdateTagVM> ExistingTags { get; set; } = new ObservableCollection<UpdateTagVM>();

        /// <summary>
        /// Unique per row; the tag lists of the row carry it so a click can find its row.
        /// </summary>
        public int RowId { get; set; }
    }
}
