using System;
using System.Windows.Input;

namespace SollaZa.MVVMLib
{
    public static class CommandBindingHelper
    {
        public static void CreateBinding(ICommand command, Type type, CommandBindingCollection collection, Action<object> execute, Predicate<object> canExecute)
        {
            ExecutedRoutedEventHandler executed = (sender, e) => { execute(e.Parameter); };
            // A null predicate means the command can always execute.
            CanExecuteRoutedEventHandler canExecuted = (sender, e) => { e.CanExecute = canExecute == null || canExecute(e.Parameter); };
            CommandBinding binding = new CommandBinding(command, executed, canExecuted);
            // The binding is registered for the whole class and also added to the given
            // collection, so both hold the same instance.
            CommandManager.RegisterClassCommandBinding(type, binding);

            collection.Add(binding);
        }
    }
}
