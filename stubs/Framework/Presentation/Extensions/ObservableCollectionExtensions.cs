// Stand-in for the maker's presentation library: collection helpers for bound lists.
using System.Collections.ObjectModel;

namespace Solribex.Presentation.View.Extensions;

public static class ObservableCollectionExtensions
{
    /// <summary>Appends the items in order, so a bound view sees the list refilled in place.</summary>
    public static void AddRange<T>(this ObservableCollection<T> items, IEnumerable<T> added)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(added);
        foreach (var item in added)
        {
            items.Add(item);
        }
    }
}
