// Stand-in for the maker's base library: a fixed set of disposables released together.
namespace Solribex;

/// <summary>
/// A set of disposables fixed at construction. Dispose releases them once; a second call does nothing.
/// </summary>
public class ImmutableDisposableContainer : IDisposable
{
    private readonly IDisposable[] itens;
    private int disposed;

    public ImmutableDisposableContainer(params IDisposable[] disposables)
    {
        itens = (IDisposable[])disposables.Clone();
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref disposed, 1) != 0)
        {
            return;
        }

        for (var i = itens.Length - 1; i >= 0; i--)
        {
            itens[i].Dispose();
        }
    }
}
