using System;
using System.Windows.Input;

namespace QuaveVex.Revit.XRAY.Views.Helpers
{
    /// <summary>
    /// ICommand over two delegates. CanExecuteChanged follows CommandManager.RequerySuggested, so
    /// bound buttons are re-evaluated when WPF requeries (after input and selection changes).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
