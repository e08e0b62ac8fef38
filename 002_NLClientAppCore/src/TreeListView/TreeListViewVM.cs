/*
 * View model for a tree displayed as a list: it owns a flat observable Nodes collection and a root
 * node created in the constructor, and Sort and ApplyFilter delegate to that root. The base class
 * supplies no filter functions and reports no active filter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace NLClientApp.Core.TreeListView
{

public class TreeListViewVM : IComparer<TreeListViewNode>
{
  private ObservableCollection<TreeListViewNode> _nodes = new ObservableCollection<TreeListViewNode>();

  private TreeListViewNode _rootNode;

  public ObservableCollection<TreeListViewNode> Nodes
  {
    get
    {
      return this._nodes;
    }
  }

  public TreeListViewNode RootNode
  {
    get
    {
      return this._rootNode;
    }
  }

  internal virtual IEnumerable<FilterMatchFun> FilterMatchFunctions
  {
    get
    {
      return Enumerable.Empty<FilterMatchFun>();
    }
  }

  public virtual bool IsFilterActive
  {
    get
    {
      return false;
    }
  }

  public TreeListViewVM()
  {
    this._rootNode = new TreeListViewVM._RootNode(this);
  }

  /// <summary>
  /// Nulls sort first; otherwise the nodes' own CompareTo decides.
  /// </summary>
  public virtual int Compare(TreeListViewNode node1, TreeListViewNode node2)
  {
    if (node1 == null)
    {
      return -1;
    }
    if (node2 == null)
    {
      return 1;
    }
    return node1.CompareTo(node2);
  }

  public void Sort()
  {
    this._rootNode.Sort();
  }

  public void DebugCheckPositions()
  {
  }

  public virtual void ApplyFilter()
  {
    this.RootNode.ApplyFilter();
    this.RootNode.UpdateView();
  }

  /// <summary>
  /// The root starts expanded and marked visible, since it has no parent that could set these
  /// flags.
  /// </summary>
  private class _RootNode : TreeListViewNode
  {
    public _RootNode(TreeListViewVM lv) : base(lv)
    {
      this.IsExpanded = true;
      this.IsExpandedVisible = true;
      this.IsVisibleComputed = true;
    }
  }
}
}
