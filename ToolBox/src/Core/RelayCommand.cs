using System;

namespace ToolBox.Core
{
    /// <summary>
    /// An ICommand built from delegates.
    /// </summary>
    public class RelayCommand : CommandBase
    {
        private Action<object> execute;
        private Func<object, bool> canExecute;
        /// <summary>
        /// Initialize relay command object
        /// </summary>
        /// <param name="execute">The action will be executed</param>
        /// <param name="canExecute">Determine whether the command can execute in its current state </param>
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            // A missing predicate becomes always-true, so CanExecute never needs a null check.
            if (canExecute == null)
                canExecute = o => true;
            this.execute = execute;
            this.canExecute = canExecute;
        }
        public override bool CanExecute(object parameter)
        {
            return this.canExecute(parameter);
        }
        protected override void OnExecute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
