using System;
using System.Windows.Input;

namespace EspressivoMaster.Model
{
    /// <summary>
    /// The ICommand behind every Cmd property of the view model. WPF asks CanExecute again whenever
    /// CommandManager.RequerySuggested is raised, which InvalidateRequerySuggested triggers.
    /// </summary>
    public class Commands : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public Commands(Action<object> execute, Func<object, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
