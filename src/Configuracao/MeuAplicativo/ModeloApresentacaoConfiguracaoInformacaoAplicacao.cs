/*
 * Holds the application width as text for the view, with change notification, and keeps a
 * reference to the shared guide model; the run start and finish hooks do nothing.
 */
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.MeuAplicativo;

public class ModeloApresentacaoConfiguracaoInformacaoAplicacao : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Starts as an empty string, not null, until a value is assigned.
    /// </summary>
    private string larguraDaAplicacao = string.Empty;
    public ModeloApresentacaoConfiguracaoInformacaoAplicacao(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        this.ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
    }

    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia { get; }
    public string LarguraDaAplicacao
    {
        get => this.larguraDaAplicacao;
        set
        {
            // Ordinal comparison means assigning an identical value raises no PropertyChanged.
            if (string.Equals(this.larguraDaAplicacao, value, StringComparison.Ordinal))
            {
                return;
            }

            this.larguraDaAplicacao = value;
            this.OnPropertyChanged(nameof(this.LarguraDaAplicacao));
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
}
