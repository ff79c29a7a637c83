/*
 * Builds and drives the simulated terminal. The private constructor creates the bus, the UI
 * context, the dialog, the navigation and the host services. It adds the shared ones to a service
 * collection that ControladorModeloAplicacaoVeiculo turns into the provider, and the guide model
 * comes from that provider. IniciarAsync is the only way in and finishes setup on the UI thread.
 * Screens are found by walking base types to PresentationModelBase, whose type arguments are input
 * and output. Opening and closing a screen close the generic navigation methods over those
 * arguments by reflection.
 */
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.DependencyInversion;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Hosts;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Exemplo;

/// <summary>
/// The host's part of the terminal: the bus, the host stand-ins, the container of this DLL and the screens' navigation,
/// wired as the terminal wires them.
/// </summary>
public sealed class Terminal : IDisposable
{
    private Terminal(string numeroSerie)
    {
        Bus = new Bus();
        Contexto = new ContextoDeSincronizacao();
        Dialogo = new DialogoConsole();
        Navegacao = new NavigationController();
        Registros = new ArmazemDeRegistros(Bus);
        Alarmes = new ArmazemDeAlarmes(Bus);
        NumeroSerie = new ServicoNumeroSerie(Bus, numeroSerie);
        Veiculo = new ControladorVeiculoSimulado(Bus, Registros, new IdentidadeDispositivo(Guid.NewGuid()));
        Monitor = new MonitorDispositivos(Bus);

        var servicos = new ServiceCollection()
            .AddSingleton(Bus)
            .AddSingleton<MessageDialog>(Dialogo)
            .AddSingleton<SynchronizationContext>(Contexto)
            .AddSingleton(Navegacao)
            .AddSingleton(new SerialPortFactory())
            .AddSingleton(new InformacaoHeader())
            .AddSingleton(Monitor);
        // The guide model is resolved once, from a provider that already holds the singletons
        // added above.
        Servicos = new ControladorModeloAplicacaoVeiculo().Build(servicos);
        Guia = Servicos.GetRequiredService<ModeloAplicacaoControladorVeiculoGuia>();
    }

    public Bus Bus { get; }
    public ContextoDeSincronizacao Contexto { get; }
    public DialogoConsole Dialogo { get; }
    public NavigationController Navegacao { get; }
    public ArmazemDeRegistros Registros { get; }
    public ArmazemDeAlarmes Alarmes { get; }
    public ServicoNumeroSerie NumeroSerie { get; }
    public ControladorVeiculoSimulado Veiculo { get; }
    public MonitorDispositivos Monitor { get; }
    public IServiceProvider Servicos { get; }
    public ModeloAplicacaoControladorVeiculoGuia Guia { get; }

    /// <summary>
    /// Starts the terminal: the guide controller, the monitor handed to the screens that take it, and the installation menu
    /// with the application and the vehicle's controller types.
    /// </summary>
    public static async Task<Terminal> IniciarAsync(string numeroSerie = "VG-0001")
    {
        var terminal = new Terminal(numeroSerie);
        await terminal.Contexto.Executar(async () =>
        {
            // Only screens with a public SetMonitorDispositivos get the shared monitor; the others
            // are skipped by the null-conditional Invoke. This happens before the controller
            // starts and the menu is pushed.
            foreach (var tela in terminal.TelasRegistradas())
                tela.GetType().GetMethod("SetMonitorDispositivos")?.Invoke(tela, new object[] { terminal.Monitor });

            await terminal.Guia.InicializarControlador();
            var tipos = new[] { 0, 1, 2 }.Select(valor => new IdentidadeTipoControlador(terminal.Guia.IdentidadeTipoControlador.IdentidadeTipoAplicacao, valor)).ToArray();
            var menu = terminal.Servicos.GetRequiredService<PresenterBase<ModeloApresentacaoTelaSelecaoInstalacaoVeiculo, Tuple<IdentidadeAplicativo, IdentidadeTipoControlador[]>, Solribex.Void>>();
            await terminal.Navegacao.PushAsync(menu, Tuple.Create(new IdentidadeAplicativo(), tipos));
        });
        // Setup returns only after the work queued by the push has run on the UI thread.
        await terminal.AguardarAsync();
        return terminal;
    }

    /// <summary>The screens this DLL registers, as the container holds them.</summary>
    public IEnumerable<object> TelasRegistradas() =>
        new ControladorModeloAplicacaoVeiculo().Registrations
            .Where(r => r.ServiceType == r.ImplementationType && IsTela(r.ImplementationType))
            .Select(r => Servicos.GetRequiredService(r.ImplementationType));

    /// <summary>Opens a registered screen that takes no input, as its menu button would.</summary>
    public Task AbrirAsync(string nome)
    {
        var tipo = TelasRegistradas().Select(t => t.GetType()).FirstOrDefault(t => t.Name == nome)
            ?? throw new InvalidOperationException($"'{nome}' não é uma tela registrada");
        // The first match by short type name wins. Argument 1 of the screen base is the output
        // type, so the presenter is looked up as PresenterBase<screen, Void, output>.
        var saida = BaseDaTela(tipo)!.GetGenericArguments()[1];
        var apresentador = Servicos.GetRequiredService(typeof(PresenterBase<,,>).MakeGenericType(tipo, typeof(Solribex.Void), saida));
        // This picks the one-parameter PushAsync and closes it over the screen and output types. A
        // screen deriving from PresentationModelBase<Void, X> gives PushAsync<Screen, X>.
        var push = typeof(NavigationController).GetMethods()
            .Single(m => m.Name == nameof(NavigationController.PushAsync) && m.GetParameters().Length == 1)
            .MakeGenericMethod(tipo, saida);
        return (Task)push.Invoke(Navegacao, new[] { apresentador })!;
    }

    /// <summary>Takes a screen off the stack, as the host's back button does for a screen that has no back of its own.</summary>
    public Task FecharAsync(object tela)
    {
        // PopAsync is closed over both arguments of the screen's base. A tela that does not derive
        // from PresentationModelBase makes the ! dereference throw.
        var pop = typeof(NavigationController).GetMethod(nameof(NavigationController.PopAsync))!
            .MakeGenericMethod(BaseDaTela(tela.GetType())!.GetGenericArguments());
        return (Task)pop.Invoke(Navegacao, new[] { tela })!;
    }

    /// <summary>Raises an alarm of the vehicle for the selected work, as the vehicle would.</summary>
    public async Task LevantarAlarmeAsync(int identidadeAlarme, bool resumido)
    {
        // A work session must be selected in the monitor. The alarm belongs to that session's work
        // under the guide's application type, and it is raised for the simulated vehicle's device.
        var sessao = Monitor.MonitorDispositivosTrabalhando.Selecionado
            ?? throw new InvalidOperationException("Nenhuma sessão de trabalho selecionada");
        var trabalho = new IdentidadeTrabalhoPorAplicacao(sessao.IdentidadeTrabalho!, Guia.IdentidadeTipoControlador.IdentidadeTipoAplicacao!);
        var alarme = new IdentidadeAlarme(identidadeAlarme);
        if (resumido)
            await Alarmes.LevantarAlarmeResumido(Veiculo.Dispositivo, trabalho, alarme, new SensoresVeiculo());
        else
            await Alarmes.LevantarAlarme(Veiculo.Dispositivo, trabalho, alarme, new SensoresVeiculo());
    }

    /// <summary>Lets the work a command started settle on the UI thread.</summary>
    public async Task AguardarAsync(int milissegundos = 300)
    {
        // The fixed delay comes first, then an empty job goes through the UI context. That thread
        // runs posted work in order, so the second await returns only after everything queued
        // before it. Work posted after that point is not awaited.
        await Task.Delay(milissegundos);
        await Contexto.Executar(() => Task.CompletedTask);
    }

    private static bool IsTela(Type tipo) => BaseDaTela(tipo) is { } b && b.GetGenericArguments()[0] == typeof(Solribex.Void);

    /// <summary>
    /// Returns the closed base, e.g. PresentationModelBase&lt;Void, X&gt;, or null when tipo is
    /// null or is not a screen.
    /// </summary>
    private static Type? BaseDaTela(Type? tipo)
    {
        for (; tipo != null; tipo = tipo.BaseType)
            if (tipo.IsGenericType && tipo.GetGenericTypeDefinition() == typeof(PresentationModelBase<,>))
                return tipo;
        return null;
    }

    public void Dispose()
    {
        Veiculo.Dispose();
        Monitor.Dispose();
        NumeroSerie.Dispose();
        Alarmes.Dispose();
        Registros.Dispose();
        (Servicos as IDisposable)?.Dispose();
    }
}
