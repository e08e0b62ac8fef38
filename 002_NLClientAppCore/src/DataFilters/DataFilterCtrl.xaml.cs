/*
 * Hosts a filter's button bar and list view, tracks whether the hosted list has a selected item,
 * and clears the bound DataFilter from a button. Setting ListView moves the SelectionChanged
 * handler from the old ListBox to the new one, and each selection change updates
 * IsListViewItemSelected.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.DataFilters
{  
  public partial class DataFilterCtrl : UserControl
  {
    public DataFilterCtrl()
    {
      InitializeComponent();
    }

    public static readonly DependencyProperty BtnBarProperty =
      DependencyProperty.Register("BtnBar", typeof(object),
        typeof(DataFilterCtrl), new PropertyMetadata());

    public object BtnBar
    {
      get { return (object)GetValue(BtnBarProperty); }
      set { SetValue(BtnBarProperty, value); }
    }

    public static readonly DependencyProperty ListViewProperty =
      DependencyProperty.Register("ListView", typeof(object), typeof(DataFilterCtrl),
        new PropertyMetadata(null, OnListViewChanged));

    public object ListView
    {
      get { return GetValue(ListViewProperty); }
      set { SetValue(ListViewProperty, value); }
    }

    /// <summary>
    /// Read-only dependency property; its value is only set through this key, by the
    /// IsListViewItemSelected setter.
    /// </summary>
    private static readonly DependencyPropertyKey _isListViewItemSelectedPropertyKey = 
      DependencyProperty.RegisterReadOnly("IsListViewItemSelected", typeof(bool), 
        typeof(DataFilterCtrl), new PropertyMetadata(false));

    bool _isListViewItemSelected;
    public bool IsListViewItemSelected
    { 
      get => _isListViewItemSelected; 
      // Stores the value in the field and the dependency property together, so the getter can read
      // the field.
      set => SetValue(_isListViewItemSelectedPropertyKey, _isListViewItemSelected = value);
    }

    public DataFilter DataFilter
    { 
      get => (DataFilter)GetValue(DataFilterProperty); 
      set => SetValue(DataFilterProperty, value);
    }
    public static readonly DependencyProperty DataFilterProperty =
      DependencyProperty.Register("DataFilter", typeof(DataFilter), typeof(DataFilterCtrl), new PropertyMetadata());

    /// <summary>
    /// Detaching from the old ListBox keeps a replaced list from still updating this control;
    /// values that are not a ListBox get no handler.
    /// </summary>
    static void OnListViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var dfCtrl = (DataFilterCtrl)d;

      if (e.OldValue is ListBox lbOld)
        lbOld.SelectionChanged -= dfCtrl.ListView_SelectionChanged;

      if (e.NewValue is ListBox lb)
        lb.SelectionChanged += dfCtrl.ListView_SelectionChanged;
    }

    void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (sender is ListBox lb)
        IsListViewItemSelected = lb.SelectedItem != null;
    }

    private void BtnClear_Click(object sender, RoutedEventArgs e)
    {
      // Clear does nothing while the filter is inactive, and a null DataFilter is skipped.
      DataFilter?.Clear();
    }
  }
}
