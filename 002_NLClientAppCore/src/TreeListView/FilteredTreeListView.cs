/*
 * Filter predicate for tree list nodes that returns true, false or null.
 */
using System.Windows;
using System.Windows.Controls;
using NetLimiter;

namespace NLClientApp.Core.TreeListView
{
	public delegate bool? FilterMatchFun(TreeListViewNode node);
}
