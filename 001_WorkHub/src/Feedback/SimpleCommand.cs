using System;
using System.Windows.Input;

namespace Work_Hub.Feedback
{
    /// <summary>A command that runs an action (the main window's key bindings).</summary>
    public sealed class SimpleCommand : ICommand
    {
        private readonly Action _run;
        public SimpleCommand(Action run) { _run = run; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _run?.Invoke();
    }
}
