// Stand-in for the maker's threading library: the awaitable that ContextSwitcher.SwitchTo returns.
using System.Runtime.CompilerServices;

namespace Solribex.Threading.CompilerServices;

public readonly struct SynchronizationContextAwaitable : INotifyCompletion
{
    private readonly SynchronizationContext? context;

    public SynchronizationContextAwaitable(SynchronizationContext? context)
    {
        this.context = context;
    }

    public SynchronizationContextAwaitable GetAwaiter() => this;

    public bool IsCompleted => context is null || ReferenceEquals(SynchronizationContext.Current, context);

    public void OnCompleted(Action continuation)
    {
        ArgumentNullException.ThrowIfNull(continuation);
        if (context is null)
        {
            continuation();
            return;
        }

        context.Post(static estado => ((Action)estado!)(), continuation);
    }

    public void GetResult()
    {
    }
}
