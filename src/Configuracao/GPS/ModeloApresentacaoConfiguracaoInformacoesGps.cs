/*
 * Exposes the guidance controller's current speed for a GPS information screen, refreshed whenever
 * the controller model raises ControladorAlteradoCalled.
 */
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;

public class ModeloApresentacaoConfiguracaoInformacoesGps: PresentationModelBase<Void, Void>
{
    private ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;
    private float velocidadeInformacaoGps;

    public ModeloApresentacaoConfiguracaoInformacoesGps(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
        // The handler is attached to the instance passed here but reads the
        // ModeloAplicacaoControladorVeiculoGuia property. After that property is replaced, the
        // handler reads the new instance while still being triggered by this one.
        modeloAplicacaoControladorVeiculoGuia.ControladorAlteradoCalled += EventoInformacaoGpsOnPropertyChanged;
    }

    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia
    {
        get => modeloAplicacaoControladorVeiculoGuia;
        set
        {
            if (Equals(modeloAplicacaoControladorVeiculoGuia, value)) return;
            modeloAplicacaoControladorVeiculoGuia = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorVeiculoGuia));
        }
    }

    public float VelocidadeInformacaoGps
    {
        get => velocidadeInformacaoGps;
        set
        {
            // Exact float comparison: any change in speed, however small, raises a notification.
            if (velocidadeInformacaoGps == value) return;
            velocidadeInformacaoGps = value;
            OnPropertyChanged(nameof(VelocidadeInformacaoGps));
        }
    }

    public void EventoInformacaoGpsOnPropertyChanged()
    {
        // With no controller, the previous speed stays shown.
        if(ModeloAplicacaoControladorVeiculoGuia.Controlador == null) return;
        // Speeds under 1 are shown as 0: 0.6 gives 0, while 1.0 and 12.3 pass through unchanged.
        VelocidadeInformacaoGps = ModeloAplicacaoControladorVeiculoGuia.Controlador.StatusControlador.Velocidade.Value >= 1
                                  ? ModeloAplicacaoControladorVeiculoGuia.Controlador.StatusControlador.Velocidade.Value
                                  : 0;
    }

    protected override Task OnRunStarting(Void input) => Task.CompletedTask;

    protected override Task OnRunFinishing() => Task.CompletedTask;
}
