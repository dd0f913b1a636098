// Stand-in for Prism's Mvvm and Commands (Prism is not served): the members the client calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Prism.Mvvm
{
    /// <summary>
    /// Raises PropertyChanged for the properties it sets.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Prism.Commands
{
    /// <summary>
    /// A command whose can-execute state is re-read when RaiseCanExecuteChanged is called.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            // Here a null can-execute check means the command is always allowed, and a null action
            // is not refused. Prism's DelegateCommand throws ArgumentNullException for either one.
            _canExecute = canExecute ?? (() => true);
        }

        public bool CanExecute() => _canExecute();

        public void Execute() => _execute();

        public override bool CanExecute(object parameter) => CanExecute();

        public override void Execute(object parameter) => Execute();
    }
}
