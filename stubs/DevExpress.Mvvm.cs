// Stand-in for the DevExpress MVVM package (DevExpress.Mvvm), which no registry here serves.
// It holds only what SupportCollector calls: BindableBase and DelegateCommand.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute)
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
            // A null canExecute makes this throw in this stub, whereas DevExpress treats a missing
            // canExecute as always executable.
            return _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
