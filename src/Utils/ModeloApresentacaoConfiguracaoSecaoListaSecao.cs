/*
 * Presentation model for a list of sections. Its run input is a section count and a single
 * distance. On start it builds one ConfiguracaoSecaoModel per section with that distance and a
 * black colour. Two commands use SynchronizedCommand with QueueEnqueue: going back pops this model
 * from the navigation stack, and confirming runs the vehicle controller model's
 * ComandoAlteraParametro. ListaDeDistancia is empty until OnRunStarting calls Verify.
 */
using System;
using System.Collections.ObjectModel;

using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

#pragma warning disable CA1001,PC018,PC003,PC009,PC003,PC011
public class ModeloApresentacaoConfiguracaoSecaoListaSecao : ModeloApresentacaoBase<
    Tuple<int, float>,
    Void>
{
    public ModeloApresentacaoConfiguracaoSecaoListaSecao(
        Bus bus,
        MessageDialog messageDialog,
        SynchronizationContext synchronizatonContext,
        NavigationController navigationController,
        ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculo)
        : base(bus, messageDialog, synchronizatonContext, navigationController)
    {
        ComandoVoltar = new SynchronizedCommand(TaskVoltar, SynchronizationBehavior.QueueEnqueue);
        ComandoConfirmar = new SynchronizedCommand(TaskConfirmar, SynchronizationBehavior.QueueEnqueue);
        ListaDeDistancia = new Collection<ConfiguracaoSecaoModel>();
        ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculo;
    }

    public int QuantidadeSecoes { get; private set; }

    public float DistanciasSessoes { get; private set; }

    public ICommand ComandoVoltar { get; set; }

    public ICommand ComandoConfirmar { get; set; }

    public Collection<ConfiguracaoSecaoModel> ListaDeDistancia { get; private set; }

    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia { get; }

    protected override Task OnRunFinishing() => Task.CompletedTask;

    /// <summary>
    /// Item1 is the count and Item2 the distance shared by every section. For example, (3, 2.5f)
    /// yields Seção 1 to Seção 3, each at 2.5.
    /// </summary>
    protected override Task OnRunStarting(Tuple<int, float> input)
    {
        QuantidadeSecoes = input.Item1;
        DistanciasSessoes = input.Item2;
        return Verify();
    }

    /// <summary>
    /// The hardware back press goes through ComandoVoltar, so it follows the same path as the back
    /// command.
    /// </summary>
    protected override void VoltarComBackButtonPress() => ComandoVoltar.Execute(null);

    private async Task TaskVoltar() => await NavigationController.PopAsync(this).WithSync();

    private Task TaskConfirmar()
    {
        ModeloAplicacaoControladorVeiculoGuia.ComandoAlteraParametro.Execute(null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a new collection and assigns it, replacing the old one rather than clearing it. With
    /// a count of zero or less the loop never runs, and ListaDeDistancia keeps its previous
    /// collection.
    /// </summary>
    private Task Verify()
    {
        var lista = new Collection<ConfiguracaoSecaoModel>();
        for (var i = 0; i < QuantidadeSecoes; i++)
        {
            lista.Add(new ConfiguracaoSecaoModel(i, DistanciasSessoes, Color.Black));
            ListaDeDistancia = lista;
        }

        return Task.CompletedTask;
    }
}
#pragma warning restore CA1001,PC018,PC003,PC009,PC003,PC011
