/*
 * Checks the vehicle module's dependency container and the installation menu's navigation on a
 * running terminal. The theory resolves every registration of either builder from a provider. For
 * ControladorModeloAplicacaoVeiculo that is the terminal's own provider; for
 * ControladorModeloAplicacaoVeiculoRegistration it is a new one built over ServicosDoHost. It
 * checks that each implementation yields one instance under every service type it is registered
 * for. The fact presses the installation menu's buttons and reads private fields of the pushed
 * menus by reflection, to see which controller types and application identity were handed over.
 */
using System.Reflection;
using Exemplo;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.DependencyInversion;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Xunit;

namespace Veiculo.Tests;

public class ContainerEMenusTests
{
    /// <summary>
    /// Reads a private instance field by name; GetField returns null for an unknown name, so a
    /// misspelt name fails with a NullReferenceException.
    /// </summary>
    private static object? Campo(object alvo, string nome) =>
        alvo.GetType().GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(alvo);

    /// <summary>The host services exemplo/Terminal.cs adds, over the running terminal's objects.</summary>
    private static IServiceCollection ServicosDoHost(Terminal t) => new ServiceCollection()
        .AddSingleton(t.Bus)
        .AddSingleton<MessageDialog>(t.Dialogo)
        .AddSingleton<SynchronizationContext>(t.Contexto)
        .AddSingleton(t.Navegacao)
        .AddSingleton(new SerialPortFactory())
        .AddSingleton(new InformacaoHeader())
        .AddSingleton(t.Monitor);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Container_ResolvesEveryRegistration_UnderEachAbstraction_WithOneGuideController(bool registration)
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var terminal = ambiente.Terminal;
        // Both builders are ImmutableContainerBuilder, so one path reads their Registrations.
        ImmutableContainerBuilder construtor = registration
            ? new ControladorModeloAplicacaoVeiculoRegistration()
            : new ControladorModeloAplicacaoVeiculo();
        // Only the registration builder gets its own provider, disposed by using at the end; for
        // the other builder the terminal's provider is used.
        using var proprio = registration ? (ServiceProvider)construtor.Build(ServicosDoHost(terminal)) : null;
        var servicos = proprio ?? terminal.Servicos;

        // All resolution runs on the terminal's context.
        var (guia, instancias) = await ambiente.LerAsync(() =>
        {
            var guia = servicos.GetRequiredService<ModeloAplicacaoControladorVeiculoGuia>();
            var instancias = new List<object>();
            foreach (var r in construtor.Registrations)
            {
                // Each service type, the implementation's own or an abstraction, yields that implementation's one instance.
                var instancia = servicos.GetRequiredService(r.ImplementationType);
                // A second resolution returns the same object, so each implementation lives once
                // per provider.
                Assert.Same(instancia, servicos.GetRequiredService(r.ImplementationType));
                // GetServices is used because a service type can have several registrations; the
                // implementation's instance must be among them.
                Assert.Contains(servicos.GetServices(r.ServiceType), s => ReferenceEquals(s, instancia));
                instancias.Add(instancia);
            }

            return (guia, instancias);
        });

        // Resolved again in a later call, the guide model is still the same object.
        Assert.Same(guia, await ambiente.LerAsync(() => servicos.GetRequiredService<ModeloAplicacaoControladorVeiculoGuia>()));
        // CMVR registers the three modes; CMV those and 18 screens, so no registration lands on another type.
        Assert.Equal(registration ? 3 : 21, instancias.Distinct().Count());
        // The remaining checks concern the terminal's own container.
        if (registration)
            return;

        // The terminal's guide controller is the container's, and every screen that takes one holds it.
        Assert.Same(terminal.Guia, guia);
        // Values of every public property typed as the guide model, across all distinct resolved
        // instances.
        var telasComGuia = instancias.Distinct()
            .SelectMany(i => i.GetType().GetProperties().Where(p => p.PropertyType == typeof(ModeloAplicacaoControladorVeiculoGuia)).Select(p => p.GetValue(i)))
            .ToList();
        // At least one screen has such a property, so the Assert.All below cannot pass on an empty
        // list.
        Assert.NotEmpty(telasComGuia);
        Assert.All(telasComGuia, g => Assert.Same(guia, g));
    }

    [Fact]
    public async Task InstallationMenu_PushesVehicleMenuWithTheTypes_GpsMenuWithAppAndFirstType_AndComandoVoltarPops()
    {
        await using var ambiente = await Ambiente.IniciarAsync();
        var navegacao = ambiente.Terminal.Navegacao;
        var servicos = ambiente.Terminal.Servicos;
        // The terminal starts with the installation menu on top.
        var instalacao = Assert.IsType<ModeloApresentacaoTelaSelecaoInstalacaoVeiculo>(navegacao.Current);
        // The terminal pushes the vehicle's three modes: 0 Nenhum, 1 Guia, 2 Piloto.
        var veiculo = new IdentidadeTipoAplicacao("Veiculo");
        // Same order as the installation menu holds them, since Assert.Equal compares element by
        // element.
        var tipos = new[] { new IdentidadeTipoControlador(veiculo, 0), new IdentidadeTipoControlador(veiculo, 1), new IdentidadeTipoControlador(veiculo, 2) };

        await ambiente.ExecutarAsync("BtnConfigVeiculo");
        var menuVeiculo = Assert.IsType<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo>(navegacao.Current);
        // The pushed menu is the container's instance.
        Assert.Same(servicos.GetRequiredService<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo>(), menuVeiculo);
        var (recebidos, enviados) = await ambiente.LerAsync(() =>
            (Campo(menuVeiculo, "identidadesTiposControlador"), Campo(instalacao, "identidadesTiposControlador")));
        Assert.Equal(tipos, recebidos);
        // Same object: the vehicle menu holds the installation menu's own collection, not a copy.
        Assert.Same(enviados, recebidos);

        await ambiente.ExecutarAsync("ComandoVoltar");
        Assert.Same(instalacao, navegacao.Current);
        // Back pops the vehicle menu, leaving only the installation menu.
        Assert.Equal(1, navegacao.Count);

        await ambiente.ExecutarAsync("BtnConfigGps");
        var menuGps = Assert.IsType<ModeloApresentacaoTelaSelecaoConfiguracaoGps>(navegacao.Current);
        Assert.Same(servicos.GetRequiredService<ModeloApresentacaoTelaSelecaoConfiguracaoGps>(), menuGps);
        var (tipo, aplicativo, aplicativoEnviado) = await ambiente.LerAsync(() =>
            (Campo(menuGps, "identidadeTipoControlador"), Campo(menuGps, "identidadeAplicativo"), Campo(instalacao, "identidadeAplicativo")));
        // The GPS menu receives only the first controller type, 0, and the installation menu's
        // application identity object itself.
        Assert.Equal(tipos[0], tipo);
        Assert.Same(aplicativoEnviado, aplicativo);

        // The GPS menu's back pops it; the installation menu's own back then pops the host's first screen.
        await ambiente.ExecutarAsync("ComandoVoltar");
        Assert.Same(instalacao, navegacao.Current);
        await ambiente.ExecutarAsync("ComandoVoltar");
        // With the installation menu popped, the stack is empty and Current is null.
        Assert.Null(navegacao.Current);
    }
}
