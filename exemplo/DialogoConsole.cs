using Solribex.Presentation.View;

namespace Exemplo;

/// <summary>
/// The terminal's message box, written to the console; the person's answer is always the first button offered.
/// </summary>
public sealed class DialogoConsole : MessageDialog
{
    public List<string> Mensagens { get; } = new();

    public override Task<MessageDialogResult> ShowAsync(string message, string? title = null, EventLevel level = EventLevel.Information, MessageDialogResult buttons = MessageDialogResult.Ok)
    {
        var texto = title == null ? message : $"{title}: {message}";
        lock (Mensagens) Mensagens.Add(texto);
        Console.WriteLine($"[dialogo {level}] {texto}");
        return Task.FromResult(buttons);
    }
}
