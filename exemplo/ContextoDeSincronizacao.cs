/*
 * Runs posted callbacks one at a time, in order, on one background thread that the constructor
 * starts and that makes this context its own current one. Send and Executar are built on Post: a
 * caller on another thread blocks on an event, or awaits a task, until the queued work has run.
 */
using System.Collections.Concurrent;

namespace Exemplo;

/// <summary>
/// The terminal's UI thread: one thread runs every posted callback in order, as the views' dispatcher does.
/// </summary>
public sealed class ContextoDeSincronizacao : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> fila = new();
    private readonly Thread thread;

    public ContextoDeSincronizacao()
    {
        thread = new Thread(Executar) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public override void Post(SendOrPostCallback d, object? state) => fila.Add((d, state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        // On the UI thread itself, queuing the callback and then waiting for it would never
        // finish, so it runs inline.
        if (Thread.CurrentThread == thread)
        {
            d(state);
            return;
        }

        using var feito = new ManualResetEventSlim();
        Exception? erro = null;
        Post(_ =>
        {
            try { d(state); }
            catch (Exception e) { erro = e; }
            finally { feito.Set(); }
        }, null);
        feito.Wait();
        if (erro != null) throw erro;
    }

    /// <summary>Runs a function on the UI thread and waits for the task it returns.</summary>
    public Task Executar(Func<Task> acao)
    {
        var fim = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // The UI thread has this context as current, so awaits inside acao resume through Post and
        // the whole function runs on that thread; its failures go to the task, not to the loop's
        // catch.
        Post(async _ =>
        {
            try
            {
                await acao();
                fim.SetResult();
            }
            catch (Exception e)
            {
                fim.SetException(e);
            }
        }, null);
        return fim.Task;
    }

    private void Executar()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state) in fila.GetConsumingEnumerable())
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Erro: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}
