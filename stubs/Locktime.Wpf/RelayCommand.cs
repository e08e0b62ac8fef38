// Stand-in for the maker's WPF library Locktime.Wpf, which can't be had here; written from its
// callers. A command that runs the action it was built with.
using System;
using System.Windows.Input;

namespace Locktime.Wpf
{
    public class RelayCommand : ICommand
    {
        readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            _execute = execute;
        }

        /// <summary>
        /// Forwarded to the command manager, so bound controls re-query when WPF suggests it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The command has no condition: it can always run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
