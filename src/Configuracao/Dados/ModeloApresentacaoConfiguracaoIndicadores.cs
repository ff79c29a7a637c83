/*
 * Holds the guidance controller model for the indicators configuration screen and raises a change
 * notification when it is replaced; its run hooks do nothing.
 */
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados;

public class ModeloApresentacaoConfiguracaoIndicadores: PresentationModelBase<Void, Void>
{
    private ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;

    public ModeloApresentacaoConfiguracaoIndicadores(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
    }

    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia
    {
        get => modeloAplicacaoControladorVeiculoGuia;
        set
        {
            // Assigning an equal instance is ignored, so bound views are notified only for a real
            // change.
            if (Equals(modeloAplicacaoControladorVeiculoGuia, value)) return;
            modeloAplicacaoControladorVeiculoGuia = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorVeiculoGuia));
        }
    }

    protected override Task OnRunFinishing() => Task.CompletedTask;

    protected override Task OnRunStarting(Void input) => Task.CompletedTask;
}
