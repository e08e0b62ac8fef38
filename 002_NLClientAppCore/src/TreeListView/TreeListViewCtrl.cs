/*
 * A ListView subclass that subscribes its own Loaded event to an empty handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Core.TreeListView
{



  public class TreeListViewCtrl : ListView
  {
    public TreeListViewCtrl()
    {
      this.Loaded += TreeListViewCtrl_Loaded;
    }

    private void TreeListViewCtrl_Loaded(object sender, RoutedEventArgs e)
    {
    }
  }
}
