// Stand-in for the maker's framework library: change notification that can be switched off.
using System.ComponentModel;

namespace Solribex.Framework;

/// <summary>
/// An <see cref="INotifyPropertyChanged"/> whose notifications the owner can suspend.
/// </summary>
public interface SuspendableNotifyPropertyChanged : INotifyPropertyChanged
{
    bool IsPropertyChangedNotificationDisabled { get; set; }
}
