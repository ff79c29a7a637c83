using Exemplo;

// The terminal: starts the DLL as the host does, then takes one line per button press (see README).
using var terminal = await Terminal.IniciarAsync();
var interpretador = new Interpretador(terminal);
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
