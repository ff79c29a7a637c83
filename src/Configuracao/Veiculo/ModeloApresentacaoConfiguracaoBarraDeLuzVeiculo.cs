/*
 * Presentation model for the vehicle light bar configuration screen. It takes no run input and
 * produces no output. It holds the guide vehicle controller handed to its constructor and exposes
 * it to the view. Its run start and finish hooks complete immediately and do no work.
 */
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
public class ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo : PresentationModelBase<Solribex.Void, Solribex.Void>
{
    private readonly ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;

    public ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        this.modeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
    }

    /// <summary>
    /// Read-only pass-through, so the view works on the same controller instance the container
    /// injected rather than building its own.
    /// </summary>
    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia => modeloAplicacaoControladorVeiculoGuia;


    protected override System.Threading.Tasks.Task OnRunStarting(Solribex.Void input)
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task OnRunFinishing()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }
}
