using Exemplo;

// The terminal: starts the DLL as the host does, then takes one line per button press (see README).
using var terminal = await Terminal.IniciarAsync();
var interpretador = new Interpretador(terminal);
// The popups the guide model raises for the views.
terminal.Guia.NotifyBoraduraCriada += () => Console.WriteLine("[popup] NotifyBoraduraCriada");
terminal.Guia.ShowPopupBordaduraNaoCriada += () => Console.WriteLine("[popup] ShowPopupBordaduraNaoCriada");
terminal.Guia.ShowPopupAlarme += e => Console.WriteLine($"[popup] ShowPopupAlarme {e.ApontamentoAlarme.Identidade.IdentidadeAlarme}");
terminal.Guia.ShowPopupAlarmeResumido += e => Console.WriteLine($"[popup] ShowPopupAlarmeResumido {e.ApontamentoAlarmeResumido.Identidade.IdentidadeAlarme}");
Console.WriteLine($"Tela: {terminal.Navegacao.Current?.GetType().Name}");

while (Console.ReadLine() is { } linha)
{
    Console.WriteLine($"> {linha}");
    try
    {
        if (!await interpretador.ExecutarAsync(linha)) break;
    }
    catch (Exception e)
    {
        Console.WriteLine($"Erro: {e.GetBaseException().Message}");
    }
}
