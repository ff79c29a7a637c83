using Exemplo;

namespace Veiculo.Tests;

/// <summary>The terminal as the example starts it, driven by the lines a person types.</summary>
public sealed class Ambiente : IAsyncDisposable
{
    private Ambiente(Terminal terminal)
    {
        Terminal = terminal;
        Interpretador = new Interpretador(terminal);
    }

    public Terminal Terminal { get; }
    public Interpretador Interpretador { get; }

    public static async Task<Ambiente> IniciarAsync() => new(await Terminal.IniciarAsync());

    public async Task ExecutarAsync(params string[] linhas)
    {
        foreach (var linha in linhas)
            await Interpretador.ExecutarAsync(linha);
    }

    /// <summary>Reads the models on the UI thread, as the views do.</summary>
    public async Task<T> LerAsync<T>(Func<T> leitura)
    {
        T valor = default!;
        await Terminal.Contexto.Executar(() => { valor = leitura(); return Task.CompletedTask; });
        return valor;
    }

    public ValueTask DisposeAsync()
    {
        Terminal.Dispose();
        return ValueTask.CompletedTask;
    }
}
