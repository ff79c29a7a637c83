/*
 * View model for choosing the application language: the constructor builds a fixed list of three
 * culture display names, selects the first and binds the save command to TaskSalvar. The save and
 * GPS-initialisation steps are virtual no-ops here, so derived classes supply the real work, and
 * InicializarValores is the entry point that runs the GPS step. The bus and guide model are only
 * stored for those subclasses.
 */
using System.Globalization;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.MeuAplicativo;
public abstract class ModeloApresentacaoConfiguracaoIdiomaAplicacao : PresentationModelBase<Void, Void>
{
    private System.Windows.Input.ICommand? comandoSalvar;
    private string idiomaSelecionado;

    protected ModeloApresentacaoConfiguracaoIdiomaAplicacao(Bus bus, ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        var cultureInfoPt = new CultureInfo("pt-BR");
        var cultureInfoSp = new CultureInfo("es-AR");
        var cultureInfoEng = new CultureInfo("en-US");
        this.ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
        // The delegate is bound to the virtual TaskSalvar, so when the command runs it calls the
        // most derived override.
        this.ComandoSalvar = new SynchronizedCommand(this.TaskSalvar);

        // Order matters: index 0 is pt-BR, which becomes the initial selection below.
        var listaIdiomas = new List<string>() { cultureInfoPt.DisplayName, cultureInfoSp.DisplayName, cultureInfoEng.DisplayName };
        this.ListaIdiomas = listaIdiomas;
        this.Bus = bus;
        this.IdiomaSelecionado = listaIdiomas[0];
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
    public IList<string> ListaIdiomas { get; }
    public string IdiomaSelecionado
    {
        get => this.idiomaSelecionado;
        set
        {
            // Ordinal comparison: only an exact string change raises PropertyChanged, and
            // assigning the same text does nothing.
            if (string.Equals(this.idiomaSelecionado, value, StringComparison.Ordinal))
            {
                return;
            }

            this.idiomaSelecionado = value;
            this.OnPropertyChanged(nameof(this.IdiomaSelecionado));
        }
    }

    protected Bus Bus { get; }

    public async Task InicializarValores()
    {
        await this.InicializarDadosConfiguracaoGps().WithSync();
    }

    /// <summary>
    /// Default does nothing; InicializarValores awaits whatever a subclass returns here.
    /// </summary>
    protected virtual Task InicializarDadosConfiguracaoGps()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }
    protected virtual Task TaskSalvar()
    {
        return Task.CompletedTask;
    }
}
