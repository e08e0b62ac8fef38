/*
 * A modal dialog edits one tag's description. It is prefilled from the tag, and Save puts the text
 * into SavedDescription before closing. Closing without saving leaves it null, so the caller can
 * tell cancel from save. AdTagVM pairs a tag model with its app list for display.
 */
using NLClientApp.Core.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NLClientApp.Modules.Applications
{
    public partial class AppDbTagEditor : Window
    {
        /// <summary>
        /// This stays null unless the Save button was used.
        /// </summary>
        public string SavedDescription { get; set; }

        public AppDbTagEditor(AdTagVM tag)
        {
            InitializeComponent();
            tbEditDesc.Text = tag.Description;
        }

        private void SaveDesc_Click(object sender, RoutedEventArgs e)
        {
            SavedDescription = tbEditDesc.Text;
            Close();
        }

        private void CloseDesc_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class AdTagVM
    {
        public NLClientApp.AppDb.AdTag Model;
        public List<NLClientApp.AppDb.AdApp> AppList;

        public string Name => Model.Name;
        public string Description => Model.Description;
        /// <summary>
        /// Example: apps a.exe and b.exe give "a.exe; b.exe; ", including the trailing separator.
        /// An empty list gives "", while a null list gives the fixed message.
        /// </summary>
        public string AppsText 
        { 
            get
			{
                if (AppList == null)
				{
                    return "No apps with the Tag in the database.";
                }
				else
				{
                    string text = "";
                    foreach(NLClientApp.AppDb.AdApp AdApp in AppList)
					{
                        text += AdApp.FileName + "; ";
                    }
                    return text;
                }
			}
        }
	}
}
