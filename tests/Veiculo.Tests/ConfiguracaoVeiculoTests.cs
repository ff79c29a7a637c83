/*
 * Drives the vehicle set-up screens of a running terminal and checks what they store and restart.
 * Each test starts its own Ambiente. It feeds ExecutarAsync a script of steps: button and command
 * names, "Path=value" assignments, "voltar", "abrir <type>" and "esperar <ms>". It then checks the
 * record store through Registro and Larguras, and the live guide model through LerAsync, which
 * reads on the terminal's context. A save that restarts the controller is followed by a 2500 ms
 * wait. The restart is proven by comparing the monitor's selected session from Sessao before and
 * after, since each start selects a new one.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Solribex;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Assets;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Dimensions.Time;
using Solribex.Mathematics.Model.Geographic;
using Xunit;

namespace Veiculo.Tests;

/// <summary>The vehicle set-up screens: each saves through the repositories to the record store and restarts the controller.</summary>
public class ConfiguracaoVeiculoTests
{
    /// <summary>What the record store holds for the guide mode of the terminal's vehicle.</summary>
    private static DispositivoControlando<ParametroTipoAplicacaoVeiculo> Registro(Ambiente a) =>
        a.Terminal.Registros.ObterDispositivoControlando(a.Terminal.Veiculo.Dispositivo, a.Terminal.Veiculo.Dispositivo, IdentidadeTipoControladorVeiculo.Guia)!;

    /// <summary>The work session the host's monitor has selected (a new one on every controller start).</summary>
    private static Guid? Sessao(Ambiente a) => a.Terminal.Monitor.MonitorDispositivosTrabalhando.Selecionado?.Id;

    /// <summary>
    /// Widths of the stored sections in record order, as doubles so they compare with array
    /// literals; an empty array when the record holds no sections, as before any section save.
    /// </summary>
    private static double[] Larguras(Ambiente a) => Registro(a).Secoes.Select(s => s.Largura.Value).ToArray();

    [Fact]
    public async Task MenuVeiculo_AbreAsQuatroTelasComSuasEntradas_EVolta()
    {
        await using var a = await Ambiente.IniciarAsync();
        var navegacao = a.Terminal.Navegacao;
        // The same button name is on the installation screen and on the vehicle menu: this first
        // press pushes the menu, and the next press, made on the menu, pushes the vehicle screen.
        await a.ExecutarAsync("BtnConfigVeiculo");
        var menu = Assert.IsType<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo>(navegacao.Current);

        await a.ExecutarAsync("BtnConfigVeiculo");
        Assert.IsType<ModeloApresentacaoConfiguracaoVeiculoVeiculo>(navegacao.Current);
        // "voltar" pops the screen on top before each next button, so every screen here is opened
        // from the menu.
        await a.ExecutarAsync("voltar", "BtnConfigBarraDeLuz");
        // Assert.Same proves the light-bar screen holds the terminal's one guide model object, not
        // just an equal one.
        Assert.Same(a.Terminal.Guia, Assert.IsType<ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo>(navegacao.Current).ModeloAplicacaoControladorVeiculoGuia);
        await a.ExecutarAsync("voltar", "BtnConfigSecoes");
        // The section screen gets the controller types the installation menu handed to the vehicle menu.
        var secao = Assert.IsType<ModeloApresentacaoConfiguracaoSecao>(navegacao.Current);
        // The controller mode values handed along are 0, 1 and 2, in that order.
        Assert.Equal([0, 1, 2], secao.IdentidadesTipoControlador.Select(t => t.Valor));
        await a.ExecutarAsync("voltar", "BtnConfigDeslocamentoImplementoY");
        Assert.IsType<ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld>(navegacao.Current);
        await a.ExecutarAsync("voltar");
        // Popping back leaves the very same menu object current, so the menu is not rebuilt.
        Assert.Same(menu, navegacao.Current);

        await a.ExecutarAsync("ComandoVoltar");
        Assert.IsType<ModeloApresentacaoTelaSelecaoInstalacaoVeiculo>(navegacao.Current);
        // ComandoVoltar pops the menu itself, leaving only the installation screen on the stack.
        Assert.Equal(1, navegacao.Count);
    }

    [Fact]
    public async Task TelaVeiculo_ComandoAlteraParametro_GuardaParametrosESensor_EDeslocamentoSoComXeY()
    {
        await using var a = await Ambiente.IniciarAsync();
        // Prefix that reaches the editable parameters through the vehicle screen's guide model;
        // each script step appends a field name and "=value".
        const string Editavel = "ModeloAplicacaoControladorVeiculoGuia.ParametrosEditavel.";
        // A record never saved from this screen has no position sensor component yet.
        Assert.Null(Registro(a).ComponenteTeoricoSensorPosicao.IdentidadeComponente);

        // The vehicle screen's fields, bound through the guide model it exposes.
        await a.ExecutarAsync("BtnConfigVeiculo", "BtnConfigVeiculo",
            Editavel + "DistanciaEntreLinhas=3", Editavel + "DeslocamentoDeImplementoX=0.5", Editavel + "DeslocamentoDeImplementoY=-1",
            "ComandoAlteraParametro");
        // Registro queries the store again, so it reflects the command just run.
        var registro = Registro(a);
        Assert.Equal(new Metre(3), registro.Parametros.DistanciaEntreLinhas);
        // Saving the parameters also sets the theoretical position sensor to the precise serial
        // sensor.
        Assert.Equal(FabricaIdentidadeComponente.SensorPosicaoPrecisoSerial, registro.ComponenteTeoricoSensorPosicao.IdentidadeComponente);
        // X 0.5 m and Y -1 m together become one UTM offset point on the record, besides the
        // separate X and Y parameters.
        var deslocamento = new PositionUtm2D(new Metre(0.5), new Metre(-1));
        Assert.Equal(deslocamento, registro.Deslocamento);
        // The running guide model has the saved spacing too, read on the terminal's context.
        Assert.Equal(new Metre(3), await a.LerAsync(() => a.Terminal.Guia.Parametros.DistanciaEntreLinhas));

        // Only X set: the parameters are stored, the implement offset the record had stays.
        await a.ExecutarAsync(Editavel + "DeslocamentoDeImplementoY=null", Editavel + "DeslocamentoDeImplementoX=2", "ComandoAlteraParametro");
        registro = Registro(a);
        Assert.Equal(new Metre(2), registro.Parametros.DeslocamentoDeImplementoX);
        // Y cleared to null is stored as null in the parameters, yet the record's offset point
        // still holds (0.5, -1): it is not rewritten when only X is set.
        Assert.Null(registro.Parametros.DeslocamentoDeImplementoY);
        Assert.Equal(deslocamento, registro.Deslocamento);
    }

    [Fact]
    public async Task ComandoAlteraParametro_LeituraDoRegistroFalha_MostraErroObterDispositivoControlando()
    {
        await using var a = await Ambiente.IniciarAsync();
        // The record store no longer finds the controlling device.
        a.Terminal.Registros.Dispose();
        // This handler answers every ObterDispositivoControlandoVeiculo request with the
        // Dispositivo_Nao_Encontrado warning; using removes the registration when the test ends.
        using var naoEncontrado = a.Terminal.Bus.RegisterRequestHandler<ObterDispositivoControlandoVeiculo, Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando>>(
            (_, _) => Task.FromResult(Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando>.FromAvisos(AvisosDispositivoControlando.Dispositivo_Nao_Encontrado)));

        // The command's read of the controlling device now gets the warning.
        await a.ExecutarAsync("ComandoAlteraParametro");

        // The message is the resource text, a colon and a space, then the warning's enum name.
        Assert.Contains($"{LanguageResourcesVeiculo.ErroObterDispositivoControlando}: Dispositivo_Nao_Encontrado", a.Terminal.Dialogo.Mensagens);
    }

    [Fact]
    public async Task ComandoAlteraMetas_GuardaOsParametrosEAsMetasNoDispositivoAplicando_SemDialogoQuandoOk()
    {
        await using var a = await Ambiente.IniciarAsync();
        var guia = a.Terminal.Guia;
        // Fields the view binds: the speed and time metas, as they are typed in.
        await a.LerAsync(() => guia.MetasSensorEditavel.VelocidadeMinima = new KilometrePerHour(2));
        await a.LerAsync(() => guia.MetasIndicadorEditavel.TempoParadoMaximo = new Second(60));

        // One command stores the parameters and all meta groups together; 1.5 becomes a 1.5 m
        // trajectory deviation alarm.
        await a.ExecutarAsync("ParametrosEditavel.DistanciaEntreLinhas=4", "MetasAlarmeEditavel.DesvioTrajetoria=1.5", "ComandoAlteraMetas");

        var dispositivo = a.Terminal.Veiculo.Dispositivo;
        // Reads the applying-device record straight from the repository over the bus, passing the
        // vehicle's device for both arguments.
        var obtido = await RepositorioDispositivoAplicandoVeiculo.Obter(a.Terminal.Bus, dispositivo, dispositivo);
        // TryGetValue is false on a warning result, so this first proves the record was found.
        Assert.True(obtido.TryGetValue(out var aplicando, out _));
        Assert.Equal(new Metre(4), aplicando.Parametros.DistanciaEntreLinhas);
        Assert.Equal(new Metre(1.5), aplicando.MetasAlarme.DesvioTrajetoria);
        Assert.Equal(new KilometrePerHour(2), aplicando.MetasSensor.VelocidadeMinima);
        Assert.Equal(new Second(60), aplicando.MetasIndicador.TempoParadoMaximo);
        Assert.DoesNotContain("Todos_Ok", a.Terminal.Dialogo.Mensagens);
    }

    [Fact]
    public async Task Secao_ComandoConfirmar_RecusaContagemZero_ListaAsSecoes_GuardaUmaPorLarguraEReinicia()
    {
        await using var a = await Ambiente.IniciarAsync();
        var navegacao = a.Terminal.Navegacao;
        // A line spacing is set, so it follows the new implement width.
        await a.ExecutarAsync("ParametrosEditavel.DistanciaEntreLinhas=3", "ComandoAlteraParametro", "BtnConfigVeiculo", "BtnConfigSecoes");
        var secao = Assert.IsType<ModeloApresentacaoConfiguracaoSecao>(navegacao.Current);

        // A count of 0 is refused on confirm: the dialog shows the below-1 message, the section
        // screen stays on top and no section is stored.
        await a.ExecutarAsync("ParametrosEditavel.QuantidadeDeSecoes=0", "ComandoConfirmar");
        Assert.Contains("Parametro Seções: Numero de seções é menor que 1", a.Terminal.Dialogo.Mensagens);
        Assert.Same(secao, navegacao.Current);
        Assert.Empty(Registro(a).Secoes);

        // The section list opens with the count and width, and its confirm stores the parameters.
        await a.ExecutarAsync("ParametrosEditavel.QuantidadeDeSecoes=4", "ParametrosEditavel.LarguraDasSecoes=0.5", "ExibirConfiguracaoSecaoVeiculo");
        // Opening the list builds one entry per section from the typed count and width: 4 entries
        // of 0.5, as floats.
        var lista = Assert.IsType<ModeloApresentacaoConfiguracaoSecaoListaSecao>(navegacao.Current);
        Assert.Equal([0.5f, 0.5f, 0.5f, 0.5f], lista.ListaDeDistancia.Select(s => s.Distancia));
        // The list's confirm stores the count 4; the section widths are checked only after the
        // section screen's own confirm below.
        await a.ExecutarAsync("ComandoConfirmar");
        Assert.Equal(4, Registro(a).Parametros.QuantidadeDeSecoes);
        await a.ExecutarAsync("ComandoVoltar");
        Assert.Same(secao, navegacao.Current);

        // Session selected before the restart, to prove a new one is selected after it.
        var antes = Sessao(a);
        // The section screen's confirm saves the sections and restarts the controller; 2500 ms
        // covers the restart.
        await a.ExecutarAsync("ComandoConfirmar", "esperar 2500");

        // One stored section per width: 4 × 0.5 m.
        Assert.Equal([0.5, 0.5, 0.5, 0.5], Larguras(a));
        Assert.NotNull(Sessao(a));
        Assert.NotEqual(antes, Sessao(a));
        // The restarted guide model keeps one session status per section.
        Assert.Equal(4, await a.LerAsync(() => a.Terminal.Guia.StatusDasSessoes.Count));
        // After its confirm the section screen is popped back to the vehicle menu.
        Assert.IsType<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo>(navegacao.Current);
        // 0 m of sections before, 2 m now: the spacing follows and is saved.
        Assert.Equal(new Metre(2), Registro(a).Parametros.DistanciaEntreLinhas);
    }

    [Fact]
    public async Task Secao_UmaSecaoDeLarguraQueMudaSo0_1m_EAceita_MasOEspacamentoNaoSegue()
    {
        await using var a = await Ambiente.IniciarAsync();

        // Spacing 3 m is saved first, then one section of 0.1 m, so the total width goes from 0 m
        // to 0.1 m.
        await a.ExecutarAsync("ParametrosEditavel.DistanciaEntreLinhas=3", "ComandoAlteraParametro", "BtnConfigVeiculo", "BtnConfigSecoes",
            "ParametrosEditavel.QuantidadeDeSecoes=1", "ParametrosEditavel.LarguraDasSecoes=0.1", "ComandoConfirmar", "esperar 2500");

        Assert.Equal([0.1], Larguras(a));
        // Unlike the four 0.5 m sections (0 m to 2 m), this 0.1 m change leaves the 3 m spacing as
        // it was.
        Assert.Equal(new Metre(3), Registro(a).Parametros.DistanciaEntreLinhas);
    }

    [Theory]
    // The list of three matches the count: its widths are stored.
    [InlineData("3", new[] { 0.75, 0.75, 0.75 })]
    // The count changed after the list: every section gets the typed width, read with the invariant culture.
    [InlineData("2", new[] { 0.5, 0.5 })]
    public async Task SecaoVeiculo_ComandoSalvar_GuardaAsLargurasEReiniciaPelaSessaoSelecionada(string numeroAoSalvar, double[] larguras)
    {
        // The terminal runs in Portuguese, where "0.5" read with the current culture would be 5.
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        await using var a = await Ambiente.IniciarAsync();
        // The terminal's context, started after the culture was set, runs under pt-BR.
        Assert.Equal("pt-BR", await a.LerAsync(() => CultureInfo.CurrentCulture.Name));
        var antes = Sessao(a);

        // The section screen is opened directly; three sections of 0.75 m are typed and
        // GerarLista() builds the list, then the count is retyped and the width changed to 0.5
        // before saving.
        await a.ExecutarAsync("abrir ModeloApresentacaoConfiguracaoSecaoVeiculo", "TextoNumeroSecoes=3", "TextoLargura=0.75", "GerarLista()",
            $"TextoNumeroSecoes={numeroAoSalvar}", "TextoLargura=0.5", "ComandoSalvar", "esperar 2500");

        Assert.Equal(larguras, Larguras(a));
        Assert.NotNull(Sessao(a));
        Assert.NotEqual(antes, Sessao(a));
        // The restarted guide model has as many session statuses as stored sections: 3 or 2.
        Assert.Equal(larguras.Length, await a.LerAsync(() => a.Terminal.Guia.StatusDasSessoes.Count));
    }

    [Fact]
    public async Task Antena_ComandoSalvar_GuardaCentimetrosEmMetros_PositivoADireita_NegativoAEsquerda_ZeroNoCentro()
    {
        await using var a = await Ambiente.IniciarAsync();
        // GPS menu first, then the antenna offset screen.
        await a.ExecutarAsync("BtnConfigGps", "BtnConfigAntena");

        // Centre needs no typing, so choosing it enables saving.
        await a.ExecutarAsync("ComandoTrocaCentro");
        // The current screen is cast to the antenna screen to read its save flag on the terminal's
        // context.
        Assert.True(await a.LerAsync(() => ((ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld)a.Terminal.Navegacao.Current!).IsSaveButtonEnabled));

        // Right keeps the sign positive and centimetres become metres: 12.5 / 100 = 0.125 m.
        await a.ExecutarAsync("ComandoTrocaDireita", "TextoKeyboard=12.5", "ComandoSalvar");
        Assert.Equal(new Metre(0.125), Registro(a).Parametros.DeslocamentoAntenaX);

        await a.ExecutarAsync("ComandoTrocaEsquerda", "TextoKeyboard=150", "ComandoSalvar");
        // Left makes it negative: 150 / 100 = 1.5, stored as -1.5 m.
        Assert.Equal(new Metre(-1.5), Registro(a).Parametros.DeslocamentoAntenaX);

        // Only a dot separates decimals: this text saves nothing.
        await a.ExecutarAsync("TextoKeyboard=1,5", "ComandoSalvar");
        // Still the value of the previous save.
        Assert.Equal(new Metre(-1.5), Registro(a).Parametros.DeslocamentoAntenaX);

        // Centre chosen after typing 80 wins: the stored offset is zero and the 80 is not used.
        await a.ExecutarAsync("TextoKeyboard=80", "ComandoTrocaCentro", "ComandoSalvar");
        Assert.Equal(Metre.Zero, Registro(a).Parametros.DeslocamentoAntenaX);
    }

    [Fact]
    public async Task DeslocamentoImplemento_ComandoSalvar_AtualizaASessao_GuardaODeslocamento_EOControladorReiniciadoOTem()
    {
        await using var a = await Ambiente.IniciarAsync();
        // Session ids of every SessaoDeTrabalhoAlterada event go into a concurrent queue, so the
        // handler can add to it while the test reads it afterwards.
        var sessoesAlteradas = new ConcurrentQueue<Guid>();
        // The subscription is removed when the test ends, through using.
        using var inscricao = a.Terminal.Bus.RegisterEventHandler<SessaoDeTrabalhoAlterada>((evento, _) =>
        {
            sessoesAlteradas.Enqueue(evento.SessaoDeTrabalho.Id);
            return Task.CompletedTask;
        });
        var antes = Sessao(a);

        // Implement offset screen from the vehicle menu; choosing centre alone enables saving.
        await a.ExecutarAsync("BtnConfigVeiculo", "BtnConfigDeslocamentoImplementoY", "ComandoTrocaCentro");
        Assert.True(await a.LerAsync(() => ((ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld)a.Terminal.Navegacao.Current!).IsSaveButtonEnabled));

        // Up with 250 cm, then save and wait for the controller restart.
        await a.ExecutarAsync("ComandoTrocaUp", "TextoKeyboard=250", "ComandoSalvar", "esperar 2500");

        // The save updated the session that was selected before the restart.
        Assert.Contains(antes!.Value, sessoesAlteradas);
        // The magnitude in metres with the centre, down and up choices; no sign.
        var esperado = (2.5f, false, false, true);
        // 250 cm / 100 = 2.5 m, with up the only choice set.
        Assert.Equal(esperado, Registro(a).Parametros.DeslocamentoAntena);
        Assert.NotNull(Sessao(a));
        Assert.NotEqual(antes, Sessao(a));
        // The restarted controller's configuration carries the same offset tuple, so the restart
        // read the saved record.
        Assert.Equal(esperado, await a.LerAsync(() =>
            a.Terminal.Guia.Controlador!.ConfiguracaoControlador.ObterParametro<ParametroTipoAplicacaoVeiculo>().DeslocamentoAntena));
    }

    [Fact]
    public async Task Implemento_Confirmar_GuardaOsParametrosEditaveisEReiniciaOControlador()
    {
        await using var a = await Ambiente.IniciarAsync();
        var antes = Sessao(a);
        // Spacing typed on the editable parameters that the implement screen confirms.
        await a.ExecutarAsync("ParametrosEditavel.DistanciaEntreLinhas=4");

        // Not registered and pushed by nothing: built with the terminal's services, as a view would hold it.
        await a.LerAsync(() =>
        {
            // The implement screen is created from the terminal's service provider, which supplies
            // its constructor arguments, and its Confirmar runs on the terminal's context; the
            // lambda returns true only because LerAsync needs a value.
            ActivatorUtilities.CreateInstance<ModeloApresentacaoConfiguracaoImplemento>(a.Terminal.Servicos).Confirmar.Execute(null);
            return true;
        });
        // Waits for the restart the confirm starts.
        await a.ExecutarAsync("esperar 2500");

        Assert.Equal(new Metre(4), Registro(a).Parametros.DistanciaEntreLinhas);
        Assert.NotNull(Sessao(a));
        Assert.NotEqual(antes, Sessao(a));
        // The restarted guide model has the new spacing.
        Assert.Equal(new Metre(4), await a.LerAsync(() => a.Terminal.Guia.Parametros.DistanciaEntreLinhas));
    }
}
