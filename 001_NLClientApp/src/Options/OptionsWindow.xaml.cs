/*
 * Builds the options dialog as a tree of OptionsItem nodes that the window can save. OptionsVM
 * creates an unnamed root, adds the "Service" and "Client" groups, then adds each page
 * registration from MainVM that passes the license check. AddItem places every node under the node
 * whose Id equals its ParentId. Pages are created the first time Page is read, and only pages
 * created this way are saved or counted as changed, both checked recursively from the root. A
 * page's ValueChanged makes OptionsVM raise HasChange, and selecting an item writes it into
 * OptionsVM.SelectedItem.
 */
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Options
{
  public class OptionsItem
  {
    private UserControl _page;
    private bool _isSelected;
    private OptionsVM _parent;
    /// <summary>
    /// Child list; it is created only for items without a page factory, so only group items can
    /// take children in AddItem.
    /// </summary>
    private List<OptionsItem> _items;

    public IEnumerable<OptionsItem> Items
    {
      get { return _items; }
    }

    public string Id { get; protected set; }
    public string Name { get; protected set; }
    public string ParentId { get; protected set; }
    public Func<UserControl> CreatePage { get; set; }

    public bool IsExpanded
    {
      get { return _isExpanded; }
      set
      {
        _isExpanded = value;
      }
    }
    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        _isSelected = value;
        if (_isSelected)
        {
          // The selection is held by OptionsVM, which raises SelectedItem; setting false does not
          // clear it there.
          _parent.SelectedItem = this;
        }
      }
    }
    public bool IsPage
    {
      get { return CreatePage != null; }
    }
    public UserControl Page
    {
      get
      {
        // The page is cached after the first successful build; a group with no children returns
        // null and is tried again on the next access.
        if (_page == null)
        {
          if (CreatePage != null)
          {
            _page = CreatePage();

            if (_page.DataContext is OptionsPageVM pageVM)
            {
              // Each created page reports edits to OptionsVM so that bindings read HasChange
              // again.
              pageVM.ValueChanged += (object sender, EventArgs args) => {
                _parent.UpdateHasChange();
              };
            }
          }
          else if (Items != null && Items.Any())
          {
            // A group has no page of its own and shows its first child's page, which recurses down
            // to the first leaf page.
            _page = Items.First().Page;
          }
        }
        return _page;
      }
    }

    private bool _isExpanded = true;

    public OptionsItem(OptionsVM parent, string id, string parentId, string name, Func<UserControl> createPage)
    {
      _parent = parent;
      Id = id;
      Name = name;
      ParentId = parentId;
      CreatePage = createPage;
      if (!IsPage)
      {
        _items = new List<OptionsItem>();
      }
    }

    public void Save()
    {
      // A page that was never opened has no instance and is skipped, so only visited pages are
      // saved.
      if (_page != null && _page.DataContext is OptionsPageVM pageVM)
      {
        try
        {
          pageVM.OnPriorSaved();
          pageVM.Save();
          pageVM.OnAfterSaved();
        }
        catch (Exception ex)
        {
          // Selecting the failing item shows its page before the error reaches the window; items
          // after it in the walk are not saved.
          _parent.SelectedItem = this;
          throw ex;
        }
      }

      if (Items != null)
      {
        foreach (var item in Items)
        {
          item.Save();
        }
      }
    }

    public bool HasChange
    {
      get
      {
        if (_page != null && _page.DataContext is OptionsPageVM pageVM && pageVM.HasChange)
        {
          return true;
        }
        if (Items != null)
        {
          foreach (var item in Items)
          {
            if (item.HasChange)
            {
              return true;
            }
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Depth-first search: the first item whose Id equals id is selected and the search stops; it
    /// returns false if nothing matches.
    /// </summary>
    public bool Select(string id)
    {
      if (Id == id)
      {
        IsSelected = true;
        return true;
      }

      if (Items != null)
      {
        foreach (var item in Items)
        {
          if (item.Select(id))
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Pre-order walk: this item, then each child's subtree in order.
    /// </summary>
    public IEnumerable<OptionsItem> All
    {
      get
      {
        yield return this;
        if (Items != null)
          foreach (var item in Items.Select(x => x.All).SelectMany(x => x))
            yield return item;
      }
    }

    public bool AddItem(OptionsItem item)
    {
      bool inserted = false;

      // Items with a null ParentId match the root, whose Id is null, and go directly under it.
      if (item.ParentId == Id)
      {
        _items.Add(item);
        inserted = true;
      }
      else
      {
        if (Items != null)
        {
          foreach (var sub in Items)
          {
            if (inserted = sub.AddItem(item))
              break;
          }
        }
      }
      // Select the first item which provides a page
      if (item.IsSelected || (_parent.SelectedItem == null && item.IsPage))
        item.IsSelected = true;

      // False means no node on this branch has the item's ParentId as its Id; OptionsVM ignores
      // the result, so such an item is left out of the tree.
      return inserted;
    }
  }

  public class OptionsVM : INotifyPropertyChanged
  {
    public OptionsItem RootItem { get; protected set; }
    private OptionsItem _selectedItem;
    public OptionsItem SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        if (_selectedItem != value)
        {
          _selectedItem = value;
          OnPropertyChanged("SelectedItem");
        }
      }
    }

    public OptionsVM()
    {
      RootItem = new OptionsItem(this, null, null, null, null);
      // The groups are added before the registrations so that registrations naming them as
      // ParentId find their parent.
      RootItem.AddItem(new OptionsItem(this, "Service", null, Core.MarkupExtensions.LangExtension.GetString("OptionsService"), null));
      RootItem.AddItem(new OptionsItem(this, "Client", null, Core.MarkupExtensions.LangExtension.GetString("OptionsClient"), null));
      foreach (var reg in Core.ViewModels.MainVM.Current.OptionsPageRegistrations)
      {
        // A registration is included when there is no active client or the client has no license;
        // otherwise CheckLicense decides.
        if (Core.ViewModels.MainVM.Current.ActiveClient == null ||
            Core.ViewModels.MainVM.Current.ActiveClient.License == null ||
            reg.CheckLicense(Core.ViewModels.MainVM.Current.ActiveClient.License.Model)
        ) {
          RootItem.AddItem(new OptionsItem(this, reg.Id, reg.ParentId, reg.Name, reg.CreatePage));
        }
      }
    }
    public void Select(string id)
    {
      RootItem.Select(id);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Save()
    {
      RootItem.Save();
    }

    public bool HasChange
    {
      get
      {
        return RootItem.HasChange;
      }
    }
    public void UpdateHasChange()
    {
      OnPropertyChanged("HasChange");
    }
  }

  /// <summary>
  /// Interaction logic for OptionsWindow.xaml
  /// </summary>
  public partial class OptionsWindow : Window
  {
    /// <summary>
    /// Set when the window loads and cleared when it unloads.
    /// </summary>
    public static OptionsWindow Current;
    
    public OptionsVM ViewModel
    {
      get { return _vm; }
    }
    private OptionsVM _vm = new OptionsVM();
    public OptionsWindow()
    {
      DataContext = _vm;
      InitializeComponent();
      Loaded += OptionsWindow_Loaded;
      Unloaded += OptionsWindow_Unloaded;
    }
    private void OptionsWindow_Loaded(object sender, RoutedEventArgs e)
    {
      Current = this;
    }
    private void OptionsWindow_Unloaded(object sender, RoutedEventArgs e)
    {
      Current = null;
    }

    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // If any page throws, Close and the settings save are skipped, and the window stays open
        // with the failing page selected.
        _vm.Save();
        Close();
        NLSettings.Default.Save();
      }
      catch (Exception ex)
      {
        UIHelper.ShowError(this, ex);
      }
    }

    private void BtnApply_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _vm.Save();
        // The window stays open, so HasChange is raised again for its bindings to read after
        // saving.
        _vm.UpdateHasChange();
        NLSettings.Default.Save();
      }
      catch (Exception ex)
      {
        UIHelper.ShowError(this, ex);
      }
    }
  }
}
