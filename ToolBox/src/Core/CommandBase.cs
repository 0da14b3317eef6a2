using System;
using System.Windows.Input;

namespace ToolBox.Core
{
    /// <summary>
    /// Base for commands whose Execute always checks CanExecute first, so a direct call cannot
    /// bypass the guard.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Handlers go to WPF's CommandManager, which keeps only weak references, so a
            // subscriber must keep its own delegate alive.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the action on the specified object
        /// </summary>
        /// <param name="parameter">Data used by the command</param>
        protected abstract void OnExecute(object parameter);

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged"/> event.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            // This asks WPF to requery every command, not just this one.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Determine whether the command can execute in its current state 
        /// </summary>
        /// <param name="parameter">Data used by the command</param>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Executes the action
        /// </summary>
        /// <param name="parameter">Data used by the command</param>
        public void Execute(object parameter)
        {
            // When CanExecute is false, the call is dropped without an error.
            if (!CanExecute(parameter))
                return;
            OnExecute(parameter);
        }
    }
}
