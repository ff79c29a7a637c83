using Exemplo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Xunit;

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

    /// <summary>Stops and starts the guide controller, as a person does from the guide screen.</summary>
    public Task ReiniciarGuiaAsync() => ExecutarAsync("guia ComandoFinalizar", "guia ComandoInicializar");

    /// <summary>The selected work, for the guide's application.</summary>
    public IdentidadeTrabalhoPorAplicacao Trabalho() =>
        new(Terminal.Monitor.MonitorDispositivosTrabalhando.Selecionado!.IdentidadeTrabalho!, Terminal.Guia.IdentidadeTipoControlador.IdentidadeTipoAplicacao!);

    /// <summary>The vehicle's application record (receiver and language settings) in the record store.</summary>
    public async Task<DispositivoAplicativo<ParametrosAplicativoVeiculo>> AplicativoAsync()
    {
        var dispositivo = Terminal.Veiculo.Dispositivo;
        var obtido = await RepositorioDispositivoAplicativoVeiculo.ObterOuInicializar(Terminal.Bus, dispositivo, dispositivo);
        Assert.True(obtido.TryGetValue(out var registro, out _));
        return registro;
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
