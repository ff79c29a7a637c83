// Stand-in for the maker's base library: a growing set of disposables released together.
namespace Solribex;

/// <summary>
/// Disposes everything added to it, last added first. Anything added after Dispose is disposed at once.
/// </summary>
public class DisposableContainer : IDisposable
{
    private readonly object gate = new();
    private readonly List<IDisposable> itens = new();
    private bool disposed;

    public void Add(IDisposable disposable)
    {
        ArgumentNullException.ThrowIfNull(disposable);
        lock (gate)
        {
            if (!disposed)
            {
                itens.Add(disposable);
                return;
            }
        }

        disposable.Dispose();
    }

    public void Dispose()
    {
        IDisposable[] liberar;
        lock (gate)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            liberar = itens.ToArray();
            itens.Clear();
        }

        for (var i = liberar.Length - 1; i >= 0; i--)
        {
            liberar[i].Dispose();
        }
    }
}
