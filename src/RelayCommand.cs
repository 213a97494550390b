using System;
using System.Windows.Input;

namespace Schleifchenturnier.Wpf;

/// <summary>
/// Einfache Command-Implementierung ohne Parameter.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="RelayCommand"/>.
    /// </summary>
    /// <param name="execute">Auszuführende Aktion.</param>
    /// <param name="canExecute">Optionale Ausführbarkeitsprüfung.</param>
    /// <exception cref="ArgumentNullException">
    /// Wird geworfen, wenn <paramref name="execute"/> <c>null</c> ist.
    /// </exception>
    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <inheritdoc />
    public bool CanExecute(object? parameter)
    {
        // A missing check means the command can always run.
        return _canExecute?.Invoke() ?? true;
    }

    /// <inheritdoc />
    public void Execute(object? parameter)
    {
        _execute();
    }

    /// <inheritdoc />
    public event EventHandler? CanExecuteChanged
    {
        // Subscribers go to the CommandManager, which re-evaluates CanExecute on its own triggers
        // such as focus and input changes.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}

/// <summary>
/// Einfache Command-Implementierung mit typisiertem Parameter.
/// </summary>
/// <typeparam name="T">Typ des Commandparameters.</typeparam>
public sealed class RelayCommand<T> : ICommand
{
    private readonly Action<T> _execute;
    private readonly Func<T?, bool>? _canExecute;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="RelayCommand{T}"/>.
    /// </summary>
    /// <param name="execute">Auszuführende Aktion.</param>
    /// <param name="canExecute">Optionale Ausführbarkeitsprüfung.</param>
    /// <exception cref="ArgumentNullException">
    /// Wird geworfen, wenn <paramref name="execute"/> <c>null</c> ist.
    /// </exception>
    public RelayCommand(Action<T> execute, Func<T?, bool>? canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <inheritdoc />
    public bool CanExecute(object? parameter)
    {
        // A null parameter goes to the check as default(T), so value-type commands still get their
        // check.
        if (parameter == null)
        {
            return _canExecute?.Invoke(default) ?? true;
        }

        if (parameter is T value)
        {
            return _canExecute?.Invoke(value) ?? true;
        }

        // A parameter of the wrong type disables the command.
        return false;
    }

    /// <inheritdoc />
    public void Execute(object? parameter)
    {
        // Execute mirrors CanExecute: null passes default(T), and a wrong-typed parameter does
        // nothing.
        if (parameter == null)
        {
            _execute(default!);
            return;
        }

        if (parameter is T value)
        {
            _execute(value);
        }
    }

    /// <inheritdoc />
    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }
}
