namespace vsmPanel.Lib.Controls.Wpf;

using System;
using System.Windows.Input;
/// <summary>
/// This class allows delegating the commanding logic to methods passed as parameters,
/// and enables a View to bind commands to objects that are not part of the element tree.
/// </summary>
public class DelegateCommand : ICommand {
    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public DelegateCommand(Action<object> execute)
        : this(execute, null) {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DelegateCommand(Action<object> execute, Predicate<object> canExecute) {
        // Rejecting a null action here means Execute can call it without its own null check.
        if (execute == null) { throw new ArgumentNullException(nameof(execute)); }

        _execute = execute;
        _canExecute = canExecute;
    }
    #endregion

    #region ICommand Members

    /// <summary>
    /// Determines if the command can execute.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    public bool CanExecute(object parameter) {
        // With no predicate the command can always execute.
        return _canExecute == null || _canExecute(parameter);
    }

    /// <summary>
    /// Occurs when the CanExecute status has changed.
    /// </summary>
    public event EventHandler CanExecuteChanged {
        // Handlers are forwarded to CommandManager.RequerySuggested, so WPF decides when
        // CanExecute is re-queried; this class never raises the event itself.
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    public void Execute(object parameter) {
        _execute(parameter);
    }
    #endregion
    #region Data
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;
    #endregion

}
