/*
 * Static helpers for modal message boxes, closing windows and display names. Each message box is
 * parented to the window that contains the given element, falling back to the MainWindow property.
 * Every box is titled with MainVM.Current.NLAppVerName, so MainWindow should be set and
 * MainVM.Current available before any dialog is shown. The exception overloads flatten the
 * inner-exception chain into text before showing it.
 */
using System;
using System.Windows;
using NLClientApp.Core.ViewModels;
using System.Windows.Controls;
using NLClientApp.Core.Settings;

namespace NLClientApp.Core
{
    public static class UIHelper
    {
        public static Window MainWindow { get; set; }


        public static void ShowError(UIElement owner, Exception ex)
        {
            ShowError(owner, ExceptionToString(ex));
        }

        /// <summary>
        /// The custom message comes first, then a blank line, then the flattened exception chain.
        /// </summary>
        public static void ShowError(UIElement owner, string message, Exception ex)
        {
            ShowError(owner, message + "\n\n" + ExceptionToString(ex));
        }

        public static void ShowError(UIElement owner, string message)
        {
            MessageBox.Show(GetMsgBoxOwner(owner), message, MainVM.Current.NLAppVerName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInfo(UIElement owner, string message)
        {
            MessageBox.Show(GetMsgBoxOwner(owner), message, MainVM.Current.NLAppVerName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowWarning(UIElement owner, string message)
        {
            MessageBox.Show(GetMsgBoxOwner(owner), message, MainVM.Current.NLAppVerName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Returns true only when the user picks Yes; any other result gives false.
        /// </summary>
        public static bool ShowConfirmation(UIElement owner, string message)
        {
            return MessageBoxResult.Yes == MessageBox.Show(GetMsgBoxOwner(owner), message, MainVM.Current.NLAppVerName, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }


        /// <summary>
        /// A null owner, or one not hosted in any window, resolves to MainWindow.
        /// </summary>
        public static Window GetMsgBoxOwner(UIElement owner)
        {
            if (owner == null)
                return MainWindow;

            return Window.GetWindow(owner) ?? MainWindow;
        }

        public static void CloseWindow(DependencyObject child)
        {
            var w = Window.GetWindow(child);
            if (w != null)
                w.Close();
        }

        /// <summary>
        /// An ActivityNode is first unwrapped to its underlying node, then a type-specific name is
        /// picked. Null gives an empty string, and unrecognised types fall back to ToString.
        /// </summary>
        public static string GetNodeName(object node)
        {
            if (node == null)
                return "";

            if (node is ActivityNode an)
                node = an.Node;

            if (node is NLNodeVM nln)
                return nln.Name;

            if (node is FilterVM flt)
                return flt.NameOrFullName;

            // Prefers the file description and falls back to the file name when the description is
            // null.
            if (node is AppVM app)
                return app?.FileDescription ?? app.FileName;

            if (node is NetworkVM net)
                return net.Name;

            return node.ToString();
        }








        /// <summary>
        /// Joins the messages of the exception and each inner exception, outermost first, one per
        /// line. For example, an outer "A" wrapping "B" gives "A\nB", and a null exception gives an
        /// empty string.
        /// </summary>
        public static string ExceptionToString(Exception ex)
        {
            string message = "";
            while (ex != null)
            {
                if (message != "")
                    message += "\n";

                message += ex.Message;

                var type = ex.GetType();



                ex = ex.InnerException;
            }
            return message;
        }
    }
}
