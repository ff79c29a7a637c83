// Stand-in for the maker's threading library: awaiting a move onto a synchronization context.
using Solribex.Threading.CompilerServices;

namespace Solribex.Threading;

public static class ContextSwitcher
{
    /// <summary>
    /// <c>await context.SwitchTo()</c> continues on <paramref name="context"/>: at once when already there
    /// (or when the context is null), otherwise the continuation is posted to it. Without an await nothing switches.
    /// </summary>
    public static SynchronizationContextAwaitable SwitchTo(this SynchronizationContext context) => new(context);
}
