/*
 * Wraps typed execute and can-execute callbacks in a CommandBinding, registers it as a class
 * binding for the given type and adds it to the given collection.
 */
using System;
using System.Windows.Input;

namespace SollaZa.MVVMLib
{
    public static class CommandBindingHelper
    {
        public static void CreateBinding<T>(ICommand command, Type type, CommandBindingCollection collection, Action<T> execute, Predicate<T> canExecute)
        {
            ExecutedRoutedEventHandler executed = (sender, e) => { execute((T)e.Parameter); };
            // A null predicate leaves the command enabled.
            CanExecuteRoutedEventHandler canExecuted = (sender, e) => { e.CanExecute = canExecute == null || canExecute((T)e.Parameter); };
            CommandBinding binding = new CommandBinding(command, executed, canExecuted);
            CommandManager.RegisterClassCommandBinding(type, binding);

            collection.Add(binding);
        }
    }
}
