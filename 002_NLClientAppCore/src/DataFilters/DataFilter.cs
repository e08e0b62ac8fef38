using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace NLClientApp.Core.DataFilters
{
  public abstract class DataFilter : ViewModel
  {
    bool _disableChangeEvent = false;
    public SearchStringParser SearchString
    { 
      get => _searchString;
      set 
      { 
        _searchString = value; 
        OnSearchStringChanged();
      }
    }
    
    bool _isActive;
    public bool IsActive
    { 
      get => _isActive; 
      set => SetProperty(ref _isActive, value);
    }

    public event EventHandler Changed;

    public void OnSearchStringChanged()
    {
      IsActive = GetIsFiltered();

      if (!_disableChangeEvent)
        OnChanged();
    }

    protected bool SetProperty<T>(ref T property, T value, bool isValueEnabled,
      [CallerMemberName]string propertyName = null)
    {
      var result = base.SetProperty(ref property, value, propertyName);
      // IsActive is recomputed even when the value did not change; Changed fires only on an actual
      // change.
      IsActive = GetIsFiltered();

      if (result && !_disableChangeEvent)
        OnChanged();

      return result;
    }

    protected bool SetList<T>(bool enabled, T value, List<T> list,
        [CallerMemberName] string propertyName = null)
    {
      // Acts only when membership differs from the requested state, so repeated calls are no-ops
      // returning false.
      if (enabled != list.Contains(value))
      {
        if (enabled)
          list.Add(value);
        else
          list.Remove(value);

        OnPropertyChanged(propertyName);
        IsActive = GetIsFiltered();

        if (!_disableChangeEvent)
          OnChanged();

        return true;
      }
      return false;
    }

    public virtual void Clear()
    {
      // Nothing to reset when no criterion is active, and no Changed is raised.
      if (!IsActive)
        return;
      
      // Suppresses Changed while the search text and each filter value are reset, so listeners get
      // a single notification at the end.
      // The shared parser of the main search box is cleared through its text, so the box empties
      // and the other panels' lists follow.
      _disableChangeEvent = true;
      if (SearchString != null && SearchString == ViewModels.MainVM.Current.SearchStringParser)
        ViewModels.MainVM.Current.SearchString = null;
      else
        SearchString?.Update(null);
      OnSearchStringChanged();

      // Only public properties marked FilterValueAttribute are reset; value types get their
      // default (false, 0), reference types get null.
      foreach(var p in GetType().GetProperties())
        if (p.GetCustomAttribute(typeof(FilterValueAttribute))!= null)
        {
          var newVal = p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null;
          p.SetValue(this, newVal);
        }

      _disableChangeEvent = false;

      OnChanged();
    }

    protected virtual void OnChanged()
    {
      Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// True while the search text holds a term.
    /// </summary>
    protected virtual bool GetIsFiltered()
    {
      return SearchString?.IsEmpty == false;
    }

    SearchStringParser _searchString;
  }
}
