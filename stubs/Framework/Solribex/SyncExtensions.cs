// Stand-in for the maker's base library: short names for ConfigureAwait(true/false).
using System.Runtime.CompilerServices;

namespace Solribex;

public static class SyncExtensions
{
    /// <summary>Resumes on the captured context (ConfigureAwait(true)).</summary>
    public static ConfiguredTaskAwaitable WithSync(this Task task) => task.ConfigureAwait(true);

    /// <summary>Resumes on the captured context (ConfigureAwait(true)).</summary>
    public static ConfiguredTaskAwaitable<T> WithSync<T>(this Task<T> task) => task.ConfigureAwait(true);

    /// <summary>Resumes on any thread (ConfigureAwait(false)).</summary>
    public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> task) => task.ConfigureAwait(false);
}
