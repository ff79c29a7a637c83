/*
 * Edits the vehicle's section layout: the user enters a section count and a width, GerarLista
 * expands them into a numbered list, and the save command writes the widths to the device
 * configuration over the bus. Saving needs the guide model's identity and a MonitorDispositivos
 * supplied through SetMonitorDispositivos. After the configuration is stored the controller is
 * stopped, waited on and started again, and then each width is copied into the editable parameters
 * and applied. Failures while storing or restarting show a critical dialog and end the process.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
public class ModeloApresentacaoConfiguracaoSecaoVeiculo : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    private string textoNumeroSecoes = string.Empty;
    private string textoLargura = string.Empty;
    private System.Windows.Input.ICommand? comandoSalvar;
    /// <summary>
    /// Each tuple is the section number (starting at 1), its width, and a colour that starts
    /// transparent.
    /// </summary>
    private ObservableCollection<Tuple<int, float, System.Drawing.Color>> secoes = [];
    private MonitorDispositivos? monitorDispositivos;
    public ModeloApresentacaoConfiguracaoSecaoVeiculo(Bus bus, MessageDialog messageDialog, ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
        this.ComandoSalvar = new SynchronizedCommand(this.TaskSalvar);
    }
    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia { get; }
    public System.Windows.Input.ICommand? ComandoSalvar
    {
        get => this.comandoSalvar;
        set
        {
            if (Equals(this.comandoSalvar, value))
            {
                return;
            }

            this.comandoSalvar = value;
            this.OnPropertyChanged(nameof(this.ComandoSalvar));
        }
    }
    public string TextoNumeroSecoes
    {
        get => this.textoNumeroSecoes;
        set
        {
            if (string.Equals(this.textoNumeroSecoes, value, StringComparison.Ordinal))
            {
                return;
            }

            this.textoNumeroSecoes = value;
            this.OnPropertyChanged(nameof(this.TextoNumeroSecoes));
        }
    }
    public string TextoLargura
    {
        get => this.textoLargura;
        set
        {
            if (string.Equals(this.textoLargura, value, StringComparison.Ordinal))
            {
                return;
            }

            this.textoLargura = value;
            this.OnPropertyChanged(nameof(this.TextoLargura));
        }
    }
    public ObservableCollection<Tuple<int, float, System.Drawing.Color>> Secoes
    {
        get => this.secoes;
        private set
        {
            if (Equals(this.secoes, value))
            {
                return;
            }

            this.secoes = value;
            this.OnPropertyChanged(nameof(this.Secoes));
        }
    }

    /// <summary>
    /// Must be called before saving; without it TaskSalvar and ReiniciarControlador return early.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        this.monitorDispositivos = monitor;
    }

    public void GerarLista()
    {
        // Builds the list only once; a non-empty list is kept even if the text fields change
        // afterwards.
        if (this.Secoes.Any())
        {
            return;
        }

        if (!int.TryParse(this.TextoNumeroSecoes, out var numeroSecoes))
        {
            return;
        }

        // Width is parsed with the invariant culture, so the decimal separator is a dot; the count
        // above uses the current culture.
        if (!float.TryParse(this.TextoLargura, CultureInfo.InvariantCulture, out var larguraSecao))
        {
            return;
        }

        // Replacing the collection raises PropertyChanged, since the setter compares by reference.
        // Example: count "3" and width "0.5" give (1, 0.5), (2, 0.5), (3, 0.5); a negative count
        // leaves the list empty.
        this.Secoes = [];

        for (var i = 0; i < numeroSecoes; i++) 
        { 
            this.Secoes.Add(new Tuple<int, float, System.Drawing.Color>(i + 1, larguraSecao, System.Drawing.Color.Transparent));
        }
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    /// <summary>
    /// Returns without saving when there is no identity or device monitor, when either text
    /// field fails to parse, or when the count is negative.
    /// </summary>
    private async Task TaskSalvar()
    {
        if (this.ModeloAplicacaoControladorVeiculoGuia.Identidade is null)
        {
            return;
        }

        if (this.monitorDispositivos is null)
        {
            return;
        }

        if (!float.TryParse(this.TextoLargura, CultureInfo.InvariantCulture, out var largura))
        {
            return;
        }

        if (!int.TryParse(this.TextoNumeroSecoes, out var numeroSecoes) || numeroSecoes < 0)
        {
            return;
        }

        var larguraSecoes = new Metre[numeroSecoes];

        for (var i = 0; i < numeroSecoes; i++)
        {
            // Per-section widths from the list are used only when its size matches the count;
            // otherwise every section gets the single width. Example: count 4 with 3 listed
            // sections gives four copies of TextoLargura.
            larguraSecoes[i] = this.Secoes.Count == numeroSecoes ? new Metre(this.Secoes[i].Item2) : new Metre(largura);
        }

        var cancellationToken = CancellationToken.None;
        // The device identity is passed as both identity arguments, and the controller type value
        // is cast to the vehicle controller type.
        var resultadoConfiguracao = await RepositorioDispositivoControlandoVeiculo.ObterOuInicializar(
            this.bus, this.ModeloAplicacaoControladorVeiculoGuia.Identidade.IdentidadeDispositivo,
            this.ModeloAplicacaoControladorVeiculoGuia.Identidade.IdentidadeDispositivo,
            (IdentidadeTipoControladorVeiculo)this.ModeloAplicacaoControladorVeiculoGuia.IdentidadeTipoControlador.Valor,
            larguraSecoes, cancellationToken).WithSync();

        if (!resultadoConfiguracao.TryGetValue(out _, out var erro))
        {
            await this.messageDialog.ShowAsync(erro.ToString(), "Erro Trocando Secoes Fechando Aplicacao",
                EventLevel.Critical, MessageDialogResult.Ok).WithSync();
            await this.Finish(Void.Value).WithSync();
            // Ends the process, so the return below is not reached.
            Environment.Exit(0);
            return;
        }

        // The controller is restarted before the parameters are written and applied below.
        await this.ReiniciarControlador().WithSync();

        for (var i = 0; i < larguraSecoes.Length; i++)
        {
            // Properties are looked up by name, numbered from 1; a section with no matching
            // property is skipped by the null-conditional. SetValue needs ParametrosEditavel to be
            // a ParametroTipoAplicacaoVeiculo.
            typeof(ParametroTipoAplicacaoVeiculo).GetProperty("LarguraSecoe" + (i + 1))?.SetValue(this.ModeloAplicacaoControladorVeiculoGuia.ParametrosEditavel, larguraSecoes[i]);
        }

        this.ModeloAplicacaoControladorVeiculoGuia.ComandoAlteraParametro.Execute(null);
    }

    private async Task ReiniciarControlador()
    {
        if (this.monitorDispositivos is null)
        {
            return;
        }

        // Stops the controller, then polls every 500 ms until no working device is selected.
        this.ModeloAplicacaoControladorVeiculoGuia.ComandoFinalizar.Execute(null);

        var cont = 0;

        while (this.monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado is not null)
        {
            await Task.Delay(500).WithSync();
            cont++;

            // After 10 polls, about 5 seconds, the restart is abandoned: a critical dialog is
            // shown and the process exits.
            if (cont >= 10) 
            {
                await this.messageDialog.ShowAsync("Erro trocando secões fechando aplicação", "Erro", EventLevel.Critical, MessageDialogResult.Ok).WithSync();

                await this.Finish(Void.Value).WithSync();

                Environment.Exit(0);
            }
        }

        this.ModeloAplicacaoControladorVeiculoGuia.ComandoInicializar.Execute(null);
    }
    /// <summary>
    /// Spins without delaying until the guide model's Controlador is null, returning true, or until
    /// more than 2 seconds pass, returning false; it runs synchronously and hands back an already
    /// completed task.
    /// </summary>
    private Task<bool> WaitForControladorBeNull()
    {
        var stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();

        while (this.ModeloAplicacaoControladorVeiculoGuia.Controlador is not null)
        {
            if (stopWatch.Elapsed > TimeSpan.FromSeconds(2))
            {
                stopWatch.Reset();
                return Task.FromResult(false);
            }
        }

        stopWatch.Reset();
        return Task.FromResult(true);
    }
}
