// Stand-in for the maker's presentation library: the command the views bind, run under a SynchronizationBehavior.
using System.Windows.Input;

namespace Solribex.Presentation.View;

/// <summary>
/// Runs its delegate on <see cref="Execute"/>, under its <see cref="SynchronizationBehavior"/>:
/// <see cref="SynchronizationBehavior.Ignore"/> and <see cref="SynchronizationBehavior.Discard"/> drop a trigger
/// that arrives while a run is in progress, <see cref="SynchronizationBehavior.QueueEnqueue"/> runs the triggers
/// one after another, <see cref="SynchronizationBehavior.Post"/> posts each run to the synchronization context
/// current when the command was built (or runs it at once when there was none).
/// A run that fails surfaces its exception the way an async void handler does (on the caller's context),
/// after the in-progress state is cleared; runs still queued behind it are dropped.
/// After <see cref="Dispose"/> nothing runs.
/// </summary>
public class SynchronizedCommand : ICommand, IDisposable
{
    private readonly Func<object?, Task> executar;
    private readonly SynchronizationBehavior behavior;
    private readonly bool canExecute;
    private readonly SynchronizationContext? context;
    private readonly object gate = new();
    private readonly Queue<object?> fila = new();
    private int emExecucao;
    private bool disposed;

    public SynchronizedCommand(Func<Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Ignore, bool canExecute = true)
        : this(Adaptar(execute), behavior, canExecute)
    {
    }

    public SynchronizedCommand(Action execute, SynchronizationBehavior behavior = SynchronizationBehavior.Ignore, bool canExecute = true)
        : this(Adaptar(execute), behavior, canExecute)
    {
    }

    public SynchronizedCommand(Action<object?> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Ignore, bool canExecute = true)
        : this(Adaptar(execute), behavior, canExecute)
    {
    }

    public SynchronizedCommand(Func<object?, Task> execute, SynchronizationBehavior behavior = SynchronizationBehavior.Ignore, bool canExecute = true)
    {
        ArgumentNullException.ThrowIfNull(execute);
        executar = execute;
        this.behavior = behavior;
        this.canExecute = canExecute;
        context = SynchronizationContext.Current;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter)
    {
        lock (gate)
        {
            return canExecute && !disposed;
        }
    }

    public void Execute(object? parameter)
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }
        }

        if (behavior == SynchronizationBehavior.Post && context is not null)
        {
            context.Post(static estado =>
            {
                var (comando, parametro) = ((SynchronizedCommand, object?))estado!;
                comando.Executar(parametro);
            }, (this, parameter));
            return;
        }

        Executar(parameter);
    }

    public void Dispose()
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            fila.Clear();
        }

        if (canExecute)
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// async void on purpose: ICommand.Execute returns nothing, so a failure is raised on the caller's
    /// context rather than lost in an unobserved task.
    /// </summary>
    private async void Executar(object? parameter)
    {
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            if (emExecucao > 0 && behavior != SynchronizationBehavior.Post)
            {
                if (behavior == SynchronizationBehavior.QueueEnqueue)
                {
                    fila.Enqueue(parameter);
                }

                return;
            }

            emExecucao++;
        }

        var concluido = false;
        try
        {
            while (true)
            {
                await executar(parameter).ConfigureAwait(true);
                lock (gate)
                {
                    if (disposed || fila.Count == 0)
                    {
                        concluido = true;
                        return;
                    }

                    parameter = fila.Dequeue();
                }
            }
        }
        finally
        {
            lock (gate)
            {
                emExecucao--;
                if (!concluido)
                {
                    fila.Clear();
                }
            }
        }
    }

    private static Func<object?, Task> Adaptar(Func<Task> execute)
    {
        ArgumentNullException.ThrowIfNull(execute);
        return _ => execute();
    }

    private static Func<object?, Task> Adaptar(Action execute)
    {
        ArgumentNullException.ThrowIfNull(execute);
        return _ =>
        {
            execute();
            return Task.CompletedTask;
        };
    }

    private static Func<object?, Task> Adaptar(Action<object?> execute)
    {
        ArgumentNullException.ThrowIfNull(execute);
        return parameter =>
        {
            execute(parameter);
            return Task.CompletedTask;
        };
    }
}
