/*
 * Wraps a ContextCommand, together with the target and sender it acts on, as a WPF ICommand.
 * Executing it either runs the command directly on that target or, when the command has
 * subcommands, asks MainVM.Current to build a submenu and opens it below the invoking element.
 */
using NLClientApp.Core.Commands;
using NLClientApp.Core.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NLClientApp.Info
{
    public class ToolsCommand : ICommand
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ContextCommand Command { get; set; }
        public object Target { get; set; }
        public UIElement Sender { get; set; }

        public ToolsCommand(UIElement sender, string name, string description, ContextCommand command, object target)
        {
            this.Name = name;
            this.Description = description;
            this.Command = command;
            this.Target = target;
            this.Sender = sender;
        }

        /// <summary>
        /// The binding's parameter is ignored, and availability is decided by the wrapped command
        /// for the stored Target.
        /// </summary>
        public bool CanExecute(object parameter) => Command.CanExecute(Target);
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (Command.SubCommands is null)
            {
                Command.Execute(Sender, Target);
                return;
            }

            var menu = MainVM.Current.CreateSubmenu(Sender, Command, Target);

            // A UIElement passed as the command parameter anchors the menu, and any other
            // parameter, including null, falls back to Sender.
            menu.PlacementTarget = parameter as UIElement ?? Sender;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.IsOpen = true;
        }
    }
}
