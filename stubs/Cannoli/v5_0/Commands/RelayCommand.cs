// Stand-in for Cannoli's relay commands (the Cannoli UI framework, which no registry serves).
using System;
using System.Windows.Input;
using Cannoli.v5_0.Interfaces.Commands;

namespace Cannoli.v5_0.Commands
{
    /// <summary>
    /// Runs an action; can run while the optional predicate says so.
    /// </summary>
    public class RelayCommand : IRelayCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private EventHandler _canExecuteChanged;

        public RelayCommand(Action i_Execute, Func<bool> i_CanExecute = null)
        {
            _execute = i_Execute;
            _canExecute = i_CanExecute;
        }

        /// <summary>
        /// Raised by RaiseCanExecuteChanged and, as for WPF's own commands, whenever WPF re-queries
        /// its commands (CommandManager.RequerySuggested).
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object i_Parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object i_Parameter) => _execute();

        public void RaiseCanExecuteChanged() => _canExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Runs an action with the command parameter cast to T (null gives default(T)).
    /// </summary>
    public class RelayCommand<T> : IRelayCommand<T>
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> i_Execute)
        {
            _execute = i_Execute;
        }

        /// <summary>
        /// Never raised: the command can always run.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object i_Parameter) => true;

        public void Execute(object i_Parameter) => _execute(i_Parameter == null ? default(T) : (T)i_Parameter);
    }
}
