/*
 * ICommand implementations that forward Execute and CanExecute to delegates given at construction,
 * in a typed-parameter form and a parameterless form. Both tie CanExecuteChanged to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own schedule; neither has a
 * method to raise the event directly.
 */
using System;
using System.Windows.Input;
namespace garvafen.ViewModel {
    public class RelayCommand<T> : ICommand {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;
        /// <summary>
        /// A null canExecute makes the command always executable; a null execute is rejected at
        /// once.
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null) {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            this.execute = execute;
            this.canExecute = canExecute;
        }
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        public bool CanExecute(object parameter) { 
            // A null parameter stands for default(T), as in Execute.
            if (parameter == null) {
                return canExecute == null || canExecute(default(T));
            }
            // Throws InvalidCastException when the parameter is not a T, for example a string
            // bound to RelayCommand<int>.
            return canExecute == null || canExecute((T)parameter); 
        }
        /// <summary>
        /// Mapping null to default(T) avoids a NullReferenceException when unboxing null to a value
        /// type; for int it passes 0.
        /// </summary>
        public void Execute(object parameter) { execute(parameter == null ? default(T) : (T)parameter); }
    }
}
namespace garvafen.ViewModel {
    public class RelayCommand : ICommand {
        private readonly Action execute;
        private readonly Func<bool> canExecute;
        public RelayCommand(Action execute, Func<bool> canExecute = null) {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            this.execute = execute;
            this.canExecute = canExecute;
        }
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        /// <summary>
        /// The parameter is ignored in both methods.
        /// </summary>
        public bool CanExecute(object parameter) { return canExecute == null || canExecute(); }
        public void Execute(object parameter) { execute(); }
    }
}
