/*
 * A window that lists every tag from the app database at MainVM.Current.AppDbPath, each paired
 * with its apps. It acts as its own DataContext and raises PropertyChanged for
 * IsSingleEntrySelected on each selection change. Editing opens AppDbTagEditor modally. A changed
 * description is written to the model and to the database, and the entry is re-added to Tags.
 */
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NLClientApp.Modules.Applications
{
    public partial class AppDbTagViewer : Window, INotifyPropertyChanged
    {
        public ObservableCollection<AdTagVM> Tags { get; set; }

		public AppDbTagViewer()
        {
            InitializeComponent();
            // The window binds to itself so that XAML can reach IsSingleEntrySelected and Tags.
            DataContext = this;

            Tags = new ObservableCollection<AdTagVM>();
            foreach (Tuple<AppDb.AdTag, List<AppDb.AdApp>> tuple in AppDb.AppDatabase.GetAllTags(MainVM.Current.AppDbPath, true))
            {
                Tags.Add(new AdTagVM { Model = tuple.Item1, AppList = tuple.Item2 });
            }
            lvTags.ItemsSource = Tags;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void UpdateProperty(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool IsSingleEntrySelected
        {
            get
            {
                // This is true only when exactly one row is selected.
                return lvTags.SelectedItems != null && lvTags.SelectedItems.Count == 1;
            }
        }
        private void LvTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateProperty("IsSingleEntrySelected");
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (lvTags.SelectedItem != null)
            {
                AppDbTagEditor tagEditor = new AppDbTagEditor(((AdTagVM)lvTags.SelectedItem)) { Owner = this, Width = 300, Height = 200 };
                tagEditor.ShowDialog();
                // A null value means the dialog was cancelled, and identical text skips the
                // database write.
                if (tagEditor.SavedDescription != null && tagEditor.SavedDescription != ((AdTagVM)lvTags.SelectedItem).Description)
				{
                    // The view model is captured before RemoveAt, because removing it clears the
                    // list's selection. AdTagVM raises no change notifications, so removing and
                    // re-adding it, which moves it to the end, is what makes the list show the new
                    // description.
                    AdTagVM adTagVM = (AdTagVM)lvTags.SelectedItem;
                    adTagVM.Model.Description = tagEditor.SavedDescription;
                    Tags.RemoveAt(lvTags.SelectedIndex);
                    Tags.Add(adTagVM);
                    AppDb.AppDatabase.UpdateTagDataInDb(MainVM.Current.AppDbPath, adTagVM.Model);
				}
            }
        }
    }
}
