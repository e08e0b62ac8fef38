// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. Builds the element tree of a saved layout: a split becomes a Grid with a GridSplitter,
// a pane a tab control (or, with one panel, the panel alone). A dragged splitter writes the new
// ratio back into its split model, so a saved layout keeps the pane sizes.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Locktime.Wpf.Models;

namespace Locktime.Wpf.Controls
{
    public static class Layout
    {
        /// <summary>
        /// Turns the panel ids of a layout into content objects; the program sets it before a
        /// layout is built.
        /// </summary>
        public static IContentHandler ContentHandler { get; set; }

        /// <summary>
        /// The element for the model; null for no model. Panel ids the handler does not know are
        /// left out.
        /// </summary>
        public static object FromModel(LayoutContentModel model)
        {
            if (model == null)
                return null;
            if (ContentHandler == null)
                throw new InvalidOperationException("Layout.ContentHandler is not set.");
            return Build(model);
        }

        static FrameworkElement Build(LayoutContentModel model)
        {
            var split = model as LayoutSplitModel;
            if (split != null)
                return BuildSplit(split);
            var pane = model as LayoutPaneModel;
            if (pane != null)
                return BuildPane(pane);
            return null;
        }

        static FrameworkElement BuildSplit(LayoutSplitModel split)
        {
            var grid = new Grid();
            double ratio = split.Ratio > 0 && split.Ratio < 1 ? split.Ratio : 0.5;
            var first = split.FirstModel != null ? Build(split.FirstModel) : null;
            var second = split.SecondModel != null ? Build(split.SecondModel) : null;
            var splitter = new GridSplitter
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                ResizeBehavior = GridResizeBehavior.PreviousAndNext,
            };

            if (split.IsVertical)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(ratio, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1 - ratio, GridUnitType.Star) });
                splitter.Height = 5;
                splitter.ResizeDirection = GridResizeDirection.Rows;
                Place(grid, first, 0, true);
                Place(grid, splitter, 1, true);
                Place(grid, second, 2, true);
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ratio, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - ratio, GridUnitType.Star) });
                splitter.Width = 5;
                splitter.ResizeDirection = GridResizeDirection.Columns;
                Place(grid, first, 0, false);
                Place(grid, splitter, 1, false);
                Place(grid, second, 2, false);
            }
            splitter.DragCompleted += (s, e) =>
            {
                double a = split.IsVertical ? grid.RowDefinitions[0].ActualHeight : grid.ColumnDefinitions[0].ActualWidth;
                double b = split.IsVertical ? grid.RowDefinitions[2].ActualHeight : grid.ColumnDefinitions[2].ActualWidth;
                if (a + b > 0)
                    split.Ratio = a / (a + b);
            };
            return grid;
        }

        static void Place(Grid grid, FrameworkElement element, int index, bool inRow)
        {
            if (element == null)
                return;
            if (inRow)
                Grid.SetRow(element, index);
            else
                Grid.SetColumn(element, index);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Modules holds comma-separated panel ids; a single panel is shown alone, several as tabs
        /// headed by their short names.
        /// </summary>
        static FrameworkElement BuildPane(LayoutPaneModel pane)
        {
            var modules = new List<LayoutModule>();
            foreach (var part in (pane.Modules ?? "").Split(','))
            {
                var id = part.Trim();
                if (id.Length == 0)
                    continue;
                var contentObject = ContentHandler.Create(id);
                if (contentObject != null)
                    modules.Add(new LayoutModule(contentObject));
            }

            if (modules.Count == 1)
                return modules[0].View;

            var tabs = new TabControl();
            foreach (var module in modules)
            {
                tabs.Items.Add(new TabItem { Header = module.ContentObject.ShortName, Content = module.View });
            }
            return tabs;
        }
    }
}
