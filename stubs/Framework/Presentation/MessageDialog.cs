// Stand-in for the maker's presentation library: the message box the host hands in.
namespace Solribex.Presentation.View;

/// <summary>
/// Shows a message and completes when the user dismisses it. The host supplies the implementation.
/// </summary>
public abstract class MessageDialog
{
    public abstract Task<MessageDialogResult> ShowAsync(string message, string? title = null,
        EventLevel level = EventLevel.Information, MessageDialogResult buttons = MessageDialogResult.Ok);
}

/// <summary>The severity of a message.</summary>
public enum EventLevel
{
    Information,
    Error,
    Critical,
}

/// <summary>The buttons offered and the one the user pressed.</summary>
public enum MessageDialogResult
{
    Ok,
}
