/*
 * ICommand implementations that pass Execute to a delegate and answer CanExecute from an optional
 * predicate. A missing predicate means the command can always run. CanExecuteChanged fires only
 * when RaiseCanExecuteChanged is called, so owners must call it after anything the predicate reads
 * has changed.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Weldeza.Shared;

namespace Weldeza.Core.Desktop.UI
{
    public class RelayCommand : ICommand
    {
        private readonly Func<bool> canExecute;
        private readonly Action execute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The parameter is ignored; only the predicate decides.
            return canExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Func<bool> canExecute;
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public RelayCommand(Func<T, Task> taskToExecute, Func<bool> canExecute = null)
        {
            this.canExecute = canExecute;
            // Execute starts the task and returns without waiting for it to finish.
            execute = t => taskToExecute(t);
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute?.Invoke() ?? true;
        }

        public void Execute(object parameter)
        {
            // A parameter that isn't a T, null included, is ignored and the action does not run.
            if (parameter is T t) execute(t);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
