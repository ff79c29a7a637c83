/*
 * Exposes the shared guide model read-only to the vehicle settings view; it holds no other state,
 * and its run start and finish hooks complete immediately without doing anything.
 */
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
public class ModeloApresentacaoConfiguracaoVeiculoVeiculo : PresentationModelBase<Void, Void>
{
    private readonly ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;

    public ModeloApresentacaoConfiguracaoVeiculoVeiculo(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        this.modeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
    }

    /// <summary>
    /// The reference is fixed at construction and cannot be replaced.
    /// </summary>
    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia => this.modeloAplicacaoControladorVeiculoGuia;

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
}
