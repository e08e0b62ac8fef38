/*
 * Lets the user copy tags from the application database onto locally known apps, and create one
 * tag filter for each chosen tag. On load, a worker thread builds the list of apps that have
 * database tags, marking tags an app lacks as available, and pushes rows to the grid through the
 * dispatcher. Clicking a tag moves it between an app's available and existing lists, keeping the
 * counters and the SelectedTags candidates in step. Saving sends the new tag lists of changed apps
 * to the service, adds filters for the checked candidates, and resets the counters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NetLimiter.Service;
using NLClientApp.Core.ViewModels;

namespace NLClientApp.AppDb
{
	/// <summary>
	/// Interaction logic for UpdatorApDbToAppList.xaml
	/// </summary>
	public partial class UpdatorApDbToAppList : Window, System.ComponentModel.INotifyPropertyChanged
	{

		//Backing variable
		ObservableCollection<UpdateAppTagsFromDbVM> _updateAppList;

		/// <summary>
		/// Holds one candidate filter per tag name. TotalCount counts how many apps have had that
		/// tag moved in, and the candidate is removed when the count drops to zero.
		/// </summary>
		public ObservableCollection<TagFilterVM> SelectedTags { get; set; } = new();
		/// <summary>
		/// Holds every row built at load, including rows with no available tags; UpdateAppList
		/// shows the subset that FilterAppList chooses.
		/// </summary>
		List<UpdateAppTagsFromDbVM> AllUpdateAppList = new();

		public ObservableCollection<UpdateAppTagsFromDbVM> UpdateAppList 
		{
			get { return _updateAppList; }
			set
			{
				_updateAppList = value; OnPropertyChanged("UpdateList"); 
			}
		}
		/// <summary>
		/// Counts tags moved from available to existing that are not yet saved. The click and
		/// bulk-button handlers raise and lower it, and save resets it to 0. Setting it refreshes
		/// the computed properties that depend on it.
		/// </summary>
		public int AddedTagsFromDB
		{
			get { return _addedTagsFromDB; }
			set
			{
				_addedTagsFromDB = value; 
				OnPropertyChanged("AddedTagsFromDB");
				OnPropertyChanged("IsSaveEnabled");
				OnPropertyChanged("AreNOTAllTagsAdded");
				OnPropertyChanged("StatusMesssage");
			}
		}

		public int FiltersToBeAddedCount
		{
			get { return _filtersToBeAddedCount; }
			set
			{
				_filtersToBeAddedCount = value;
				OnPropertyChanged("FiltersToBeAddedCount");
				OnPropertyChanged("IsSaveEnabled");
				OnPropertyChanged("StatusMesssage");
			}
		}

		/// <summary>
		/// Only an actual change reruns FilterAppList, which rebuilds the visible rows from
		/// AllUpdateAppList.
		/// </summary>
		public bool ShowOnlyAvailable
		{
			get { return _showOnlyAvailable; }
			set
			{
				if(value != _showOnlyAvailable)
				{
					_showOnlyAvailable = value;
					FilterAppList();
					OnPropertyChanged("ShowOnlyAvailable");
				}
			}
		}

		/// <summary>
		/// Grows during load by each app's number of available tags. AreNOTAllTagsAdded compares it
		/// with AddedTagsFromDB.
		/// </summary>
		public int TotalNumberOfTagsFromDb
		{
			get { return _totalNumberOfTagsFromDb; }
			set
			{
				_totalNumberOfTagsFromDb = value;
				OnPropertyChanged("AreNOTAllTagsAdded");
			}
		}

		public int SelectedAppsCount
		{
			get { return _selectedAppsCount; }
			set
			{
				_selectedAppsCount = value;
				OnPropertyChanged("SelectedAppsCount");
				OnPropertyChanged("StatusMesssage");
			}
		}

		public List<string> ExistingFiltersList
		{
			get { return _existingFiltersList; }
			set
			{
				_existingFiltersList = value;
				OnPropertyChanged("ExistingFiltersListString");
			}
		}
		/// <summary>
		/// Puts "; " after every name, so the list [a, b] gives "a; b; ".
		/// </summary>
		public string ExistingFiltersListString
		{
			get
			{
				string str = "";
				_existingFiltersList.ForEach(x => str += x + "; ");
				return str;
			}
		}

		/// <summary>
		/// For example, 2 added tags and 1 checked filter give "2 tags and 1 filter(s) selected.",
		/// and a nonzero SelectedAppsCount alone gives "0 tags and 0 filter(s) selected.".
		/// </summary>
		public string StatusMesssage
		{
			get
			{
				if ((SelectedAppsCount > 0) || (AddedTagsFromDB> 0) || (FiltersToBeAddedCount > 0))
					return AddedTagsFromDB.ToString() + " tags and " + FiltersToBeAddedCount.ToString() + " filter(s) selected.";
				else
					return "Select Tags and Filters which should be added to your system from the AppDb.";
			}
		}

		#region Manage Buttons states
		public bool IsSaveEnabled
        {
            get
            {
				return ((AddedTagsFromDB > 0) || (FiltersToBeAddedCount > 0));
			}
		}
		public bool AreNOTAllTagsAdded
        {
            // True while some tags found available at load have not been moved; for example, 5
            // available and 3 added gives true.
            get { return _totalNumberOfTagsFromDb > _addedTagsFromDB; }
        }
		#endregion
		//Backing variables
		private int _addedTagsFromDB;
		private int _filtersToBeAddedCount;
		private bool _showOnlyAvailable = true;
		private int _totalNumberOfTagsFromDb;
		private int _selectedAppsCount;
		private List<string> _existingFiltersList = new();

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		public UpdatorApDbToAppList()
		{
			InitializeComponent();
			Loaded += UpdatorApDbToAppList_Loaded;
			
			//Must be initialized when the UI is created. Otherwhise the DataGrid throws an exception
			UpdateAppList = new ObservableCollection<UpdateAppTagsFromDbVM>();
			// The window is its own DataContext, so XAML bindings resolve against these
			// properties.
			DataContext = this;
		}
		
		/// <summary>
		/// The grid stays disabled until loading finishes, so no tag can be moved while rows are
		/// still arriving.
		/// </summary>
		private void UpdatorApDbToAppList_Loaded(object sender, RoutedEventArgs e)
		{
			MainGrid.IsEnabled = false;
			// Loading runs off the UI thread. Changes to UpdateAppList, ExistingFiltersList and
			// the grid are posted back through the Dispatcher.
			_ = Task.Factory.StartNew(() => LoadAppListFromDb());
		}

		private void LoadAppListFromDb()
		{
			// Numbers rows from 1 in load order. The click handler matches RowId against a
			// ListView's Tag to find the clicked row.
			int RowId = 1;
			// Used only as a set of the distinct tag names seen, whether they come from the
			// database or are already on an app.
			SortedList<string, string> allTagSorted = new();

			foreach (var item in AppDatabase.GetAppDbToLocalAppListUpdateList(MainVM.Current.AppDbPath, MainVM.Current.ActiveClient.Apps))
			{
				ObservableCollection<UpdateTagVM> exiTags = new();
				ObservableCollection<UpdateTagVM> aviTags = new();
				foreach (var avTag in item.Tags)
				{
					UpdateTagVM aviTag;
					// A database tag is available when the app has no tags, or none with the same
					// name; tags the app already has are not added to aviTags.
					if ((item.AppInNL.Tags == null) || (item.AppInNL.Tags.Find(x => x == avTag.Name) == null))
					{
						//NOT Existing
						aviTag = new UpdateTagVM()
						{
							TagName = avTag.Name,
							TagDescription = avTag.Description,
							IsNotExisting = true
						};
						aviTags.Add(aviTag);
						
					}
					
					//Collect all Tags
					if (allTagSorted.ContainsKey(avTag.Name) == false)
                    {
						allTagSorted.Add(avTag.Name, avTag.Name);
					}
				}

				// Each tag the app already has becomes an existing entry with IsNotExisting false,
				// so the click handler never moves it back to available.
				if (item.AppInNL.Tags != null)
                {
					foreach (var tag in item.AppInNL.Tags)
                    {
						var exiTag = new UpdateTagVM()
						{
							TagName = tag,
							TagDescription = tag,
							IsNotExisting = false
						};

						exiTags.Add(exiTag);

						//Collect all Tags
						if (allTagSorted.ContainsKey(tag) == false)
						{
							allTagSorted.Add(tag, tag);
						}
					}
				}

				TotalNumberOfTagsFromDb = TotalNumberOfTagsFromDb + aviTags.Count;

				var vm = new UpdateAppTagsFromDbVM()
				{
					Model = item,
					AvailableTags = aviTags,
					ExistingTags = exiTags,
					RowId = RowId++
				};
				AllUpdateAppList.Add(vm);
				// Only apps with something to add are shown at first. Rows are posted to the UI
				// thread because UpdateAppList is bound to the grid.
				if(vm.AvailableTags.Count > 0)
				{
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						UpdateAppList.Add(vm);
					}));
				}
			}

			//Collect the existing filters
			List<string> ExistingFiltersListTemp = new();
			// A filter counts as existing for a tag only when it has exactly one function, an
			// FFTagEqual with a single value, naming a tag seen during load. Each such tag is
			// listed once.
			foreach (var filter in MainVM.Current.ActiveClient.Filters)
			{
				if(filter.Functions.Count == 1)
				{
					if (filter.Functions[0].ModelType == typeof(FFTagEqual))
					{
						if (filter.Functions[0].Values.Count == 1)
                        {
							var tag = filter.Functions[0].Values[0] as FilterValTagVM;
                            if (allTagSorted.ContainsKey(tag.Model.Tag))
                            {
								if(ExistingFiltersListTemp.Find(x => x == tag.Model.Tag) == null)
                                {
									ExistingFiltersListTemp.Add(tag.Model.Tag);
								}
                            }
                        }
					}
				}
			}
			// Posted after all the row additions, so the grid is enabled only after the queued
			// rows and the filter list have been applied.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				ExistingFiltersList = ExistingFiltersListTemp;
			}));

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				MainGrid.IsEnabled = true;

			}));

		}

		/// <summary>
		/// With ShowOnlyAvailable on, a row is hidden when it has no available tags, or when any of
		/// its existing tags was moved in and not yet saved.
		/// </summary>
		private void FilterAppList()
		{
			UpdateAppList.Clear();
			foreach (var item in AllUpdateAppList)
			{
				if (ShowOnlyAvailable)
				{
					if(item.AvailableTags.Count == 0)
                    {
						continue;
                    }
					if(item.ExistingTags.FirstOrDefault(x => x.IsNotExisting) != null)
                    {
						continue;
                    }
				}
				UpdateAppList.Add(item);
			}
		}
		private void lbTags_SelectionChanged(object sender, RoutedEventArgs e)
		{
			var selItem = (sender as System.Windows.Controls.ListView).SelectedItem as UpdateTagVM;
		}

		/// <summary>
		/// Clears a row selection as soon as it is made, so no row stays selected.
		/// </summary>
		private void DgAppList_SelectionChanged(object sender, RoutedEventArgs e)
		{
			dgAppList.UnselectAll();
		}

		

		/// <summary>
		/// When removed is true, the tag went back to available: its candidate's count drops, and
		/// the candidate is removed at zero. Otherwise, a tag already covered by an existing filter
		/// is skipped, a new candidate starts at 1, and a known candidate is counted up. For
		/// example, moving tag X on two apps and back on one leaves X with TotalCount 1.
		/// </summary>
		private void OnTagMovedToExisting(UpdateTagVM tag, bool removed)
        {
            if (removed)
            {
				//Remove the tag
				var oldFilte = SelectedTags.FirstOrDefault(x => (x.TagName == tag.TagName));
				if(oldFilte != null)
                {
					oldFilte.TotalCount--;
					if(oldFilte.TotalCount == 0)
                    {
						SelectedTags.Remove(oldFilte);
                    }
                }
            }
            else
            {
				//Check if the Tag is already existing
				if(ExistingFiltersList.Find(x=>x == tag.TagName)!= null)
                {
					//No need to create a new Tag. Abort here
					return;
                }

				//Add new
				var oldFilte = SelectedTags.FirstOrDefault(x => (x.TagName == tag.TagName));
				if (oldFilte == null)
				{
					var vm = new TagFilterVM
					{
						IsNotExisting = true,
						TagName = tag.TagName,
						TagDescription = tag.TagDescription,
						TotalCount = 1
					};
					SelectedTags.Add(vm);
				}
				else
				{
					oldFilte.TotalCount++;
				}
			}
        }

		/// <summary>
		/// Handles a click in either tag list of a row. The row is found by RowId against the
		/// ListView's Tag, and ItemsSource tells which list was clicked. Available tags always
		/// move; existing tags move back only when IsNotExisting shows they were moved in and not
		/// saved.
		/// </summary>
		private void ListView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			ListView? lv = sender as ListView;
			if(lv != null)
			{
				var tag = lv.SelectedItem as UpdateTagVM;
				if (tag == null)
					return;

				string lvTagRowID = lv.Tag.ToString();

				foreach (var item in UpdateAppList)
				{
					if (item.RowId.ToString() == lvTagRowID)
					{
						if (lv.ItemsSource == item.AvailableTags)
						{
							AddedTagsFromDB++;
							item.AvailableTags.Remove(tag);	
							item.ExistingTags.Add(tag);
							OnTagMovedToExisting(tag, false);
							return;
						}
						else
						{
							//This is a already exiting tag. This case can only apply when the tag is a "not existing" tag!

							if (tag.IsNotExisting == true)
							{
								AddedTagsFromDB--;
								item.ExistingTags.Remove(tag);
								item.AvailableTags.Add(tag);
								OnTagMovedToExisting(tag, true);
								return;
							}
						}
					}
				}
			}
			else
			{
				e.Handled = false;
			}
		}

		/// <summary>
		/// Undoes every unsaved move on the visible rows: moved tags return to available and their
		/// candidates are counted down, while tags the app already had stay. ExistingTags is
		/// refilled after the inner loop because it cannot be changed while it is being enumerated.
		/// </summary>
		private void BtnRemoveAll_Click(object sender, RoutedEventArgs e)
		{

			foreach (var item in UpdateAppList)
			{
				var exisingTagsToKeep = new List<UpdateTagVM>();
				foreach (var exiTag in item.ExistingTags)
				{
					if(exiTag.IsNotExisting)
					{
						AddedTagsFromDB--;
						item.AvailableTags.Add(exiTag);
						OnTagMovedToExisting(exiTag, true);
					}
					else
                    {
						exisingTagsToKeep.Add(exiTag);
                    }
				}
				item.ExistingTags.Clear();
				foreach (var item2 in exisingTagsToKeep)
				{
					item.ExistingTags.Add(item2);
				}
			}
		}

		/// <summary>
		/// Moves every available tag of each visible row, taking index 0 repeatedly until the list
		/// is empty, so the collection is never changed while it is being enumerated.
		/// </summary>
		private void BtnAddAll_Click(object sender, RoutedEventArgs e)
		{
			
			foreach(var item in UpdateAppList)
            {
				while(item.AvailableTags.Count > 0)
                {
					var avaTag = item.AvailableTags[0];
					item.AvailableTags.RemoveAt(0);
					item.ExistingTags.Add(avaTag);
					AddedTagsFromDB++;
					OnTagMovedToExisting(avaTag, false);
				}
            }
		}

		/// <summary>
		/// Only apps whose existing list holds moved-in tags are sent to the service. Those tags
		/// are marked as existing, so they no longer count as pending.
		/// </summary>
		private void BtnSave_Click(object sender, RoutedEventArgs e)
		{
			//Incase that there are still tags which should be added...Updated the app object and send to NLService
			foreach (var item in AllUpdateAppList)
			{
				//Count how many tags should be added for this app
				int NumberOfTagsToBeAdded = 0;
				// A new list, the earlier tags and the added ones, is given to the app once filled, so
				// the app raises the change of its tags.
				List<string> tags = new(item.Model.AppInNL.Tags ?? new());
				foreach (var tag in item.ExistingTags)
				{
					if (tag.IsNotExisting == true)
					{
						tag.IsNotExisting = false;
						tags.Add(tag.TagName);
						NumberOfTagsToBeAdded++;
					}
				}
				//Update the app info
				if (NumberOfTagsToBeAdded != 0)
				{
					item.Model.AppInNL.Tags = tags;
					//Save the values in the first appInfo (the one coming from NL service)
					//This is required since NL adds additional tags from their appdb, which would be deleted here
					AppInfo appInfoNew = new(item.Model.AppInNL.AppId)
					{
						CompanyName = item.Model.AppInNL.CompanyName,
						FileDescription = item.Model.AppInNL.FileDescription,
						FileVersion = item.Model.AppInNL.FileVersion,
						ProductName = item.Model.AppInNL.ProductName,
						ProductVersion = item.Model.AppInNL.ProductVersion,
						Tags = item.Model.AppInNL.Tags,
					};

					MainVM.Current.ActiveClient.Model.UpdateAppInfo(item.Model.AppInNL.AppId, appInfoNew);
				}
			}

			//Add new filters
			foreach (var item in lvFilters.Items)
			{
				// Each checked candidate becomes a filter named after the tag, with a single
				// FFTagEqual function, which is the same shape the load step recognizes as an
				// existing filter.
				var tFilter = item as TagFilterVM;
				if (tFilter.Selected)
				{
					Filter newFilter = new(tFilter.TagName);
					newFilter.Functions.Add(new FFTagEqual(tFilter.TagName));
					MainVM.Current.ActiveClient.Model.AddFilter(newFilter);
					//Update the UI
					ExistingFiltersList.Add(tFilter.TagName);
					OnPropertyChanged("ExistingFiltersListString");
				}
			}
			//Clear storage list
			SelectedTags.Clear();
			// Resetting the counters and rerunning FilterAppList hides rows that no longer have
			// available tags once the moved tags are saved.
			AddedTagsFromDB = 0;
			FiltersToBeAddedCount = 0;
			FilterAppList();
		}
		private void ChkShowAvailable_Checked(object sender, RoutedEventArgs e)
		{
		}

		private void LbExiFilters_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			
		}

		private void LbAvaFilters_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			
		}

		/// <summary>
		/// FiltersToBeAddedCount follows each candidate's check box, which enables Save even when
		/// no tags were moved.
		/// </summary>
		private void FilterCreation_Checked(object sender, RoutedEventArgs e)
		{
			FiltersToBeAddedCount++;
		}

		private void FilterCreation_Unchecked(object sender, RoutedEventArgs e)
		{
			FiltersToBeAddedCount--;
		}
	}
}
