/*
 * Wraps a parameterless Action as an ICommand that can always execute and ignores its parameter.
 */
using System;
using System.Windows.Input;

namespace Plugin.Sdk.Wpf.Commands
{
    /// <summary>
    /// Команда из делегата
    /// </summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action _execute;

        /// <param name="execute">Действие команды</param>
        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        /// <inheritdoc />
        public event EventHandler CanExecuteChanged
        {
            // Handlers are thrown away because CanExecute never changes, so WPF never needs to
            // query it again.
            add { }
            remove { }
        }

        /// <inheritdoc />
        public bool CanExecute(object parameter) => true;

        /// <inheritdoc />
        public void Execute(object parameter) => _execute();
    }
}
