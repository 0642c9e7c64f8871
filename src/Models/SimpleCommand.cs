namespace WpfAppUpdaterTest1.Models
{
    using System;
    using System.Windows.Input;


    /// <summary>
    /// Provides a more generic implementation of <see cref="ICommand"/> because it can execute any Delegate.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Action executeAction;

        /// <summary>
        /// Never raised. CanExecute is always true, so bound controls stay enabled.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleCommand" /> class.
        /// </summary>
        /// <param name="action">The Action to execute; can not be null.</param>
        public SimpleCommand(Action action)
        {
            this.executeAction = action;
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <inheritdoc />
        public void Execute(object parameter)
        {
            // The parameter is ignored. A null action fails here, on execution, not at
            // construction.
            this.executeAction.Invoke();
        }
    }

}
