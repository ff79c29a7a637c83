/*
 * Turns the controller model's travel, working and stopped times into three percentage strings for
 * a report screen. The constructor subscribes both to the current Indicadores object and to the
 * controller model itself. When the controller announces a new Indicadores, the subscription moves
 * to the new object and a recalculation is attempted. Each recalculation sums the three times,
 * divides each by the total and formats the results, at most once per second.
 */
using System.ComponentModel;
using System.Globalization;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados;

public class ModeloApresentacaoConfiguracaoRelatorio: PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Starts at the construction second, so an indicator change in that same second does not yet
    /// recalculate, and the strings stay empty until a later second.
    /// </summary>
    private int timeIndicador = (int)DateTime.Now.TimeOfDay.TotalSeconds;
    private string enTransladoPorcentagem = string.Empty;
    private string trabalhadoPorcentagem = string.Empty;
    private string paradoPorcentagem = string.Empty;
    /// <summary>
    /// Remembers the object currently subscribed to, so its handler can be removed once Indicadores
    /// is replaced.
    /// </summary>
    private INotifyPropertyChanged indicadores;

    public ModeloApresentacaoConfiguracaoRelatorio(Bus bus, ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        Bus = bus;
        ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
        // Percentages are recomputed only when an indicator property changes or Indicadores is replaced, never on a timer.
        indicadores = modeloAplicacaoControladorVeiculoGuia.Indicadores;
        indicadores.PropertyChanged += IndicadoresTempo_PropertyChanged;
        // The controller model replaces Indicadores, so the subscription and the percentages follow the current object.
        modeloAplicacaoControladorVeiculoGuia.PropertyChanged += ModeloAplicacaoControladorVeiculoGuia_PropertyChanged;
    }

    /// <summary>
    /// Formatted share of travel time, such as "30.00%"; empty until the first recalculation.
    /// </summary>
    public string EnTransladoPorcentagem
    {
        get => enTransladoPorcentagem;
        private set
        {
            if (string.Equals(enTransladoPorcentagem, value, StringComparison.Ordinal)) return;
            enTransladoPorcentagem = value;
            OnPropertyChanged(nameof(EnTransladoPorcentagem));
        }
    }

    public string TrabalhadoPorcentagem
    {
        get => trabalhadoPorcentagem;
        private set
        {
            if (string.Equals(trabalhadoPorcentagem, value, StringComparison.Ordinal)) return;
            trabalhadoPorcentagem = value;
            OnPropertyChanged(nameof(TrabalhadoPorcentagem));
        }
    }

    public string ParadoPorcentagem
    {
        get => paradoPorcentagem;
        private set
        {
            if (string.Equals(paradoPorcentagem, value, StringComparison.Ordinal)) return;
            paradoPorcentagem = value;
            OnPropertyChanged(nameof(ParadoPorcentagem));
        }
    }

    public Bus Bus { get; }

    public ModeloAplicacaoControladorVeiculoGuia ModeloAplicacaoControladorVeiculoGuia { get; }

    protected override Task OnRunFinishing() => Task.CompletedTask;

    protected override Task OnRunStarting(Void input) => Task.CompletedTask;

    private void ModeloAplicacaoControladorVeiculoGuia_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of the Indicadores property matters; other property changes are ignored.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorVeiculo.Indicadores)) return;
        indicadores.PropertyChanged -= IndicadoresTempo_PropertyChanged;
        indicadores = ModeloAplicacaoControladorVeiculoGuia.Indicadores;
        indicadores.PropertyChanged += IndicadoresTempo_PropertyChanged;
        // Forwarding the event recalculates at once for the new object. If a recalculation already
        // ran in the current second, the strings instead wait for the next indicator change.
        IndicadoresTempo_PropertyChanged(indicadores, e);
    }

    private void IndicadoresTempo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Throttles recalculation to at most once per wall-clock second, however often the
        // indicators fire. Any other second counts, so the count starting again at midnight does too.
        int segundosAtual = (int)DateTime.Now.TimeOfDay.TotalSeconds;
        if (segundosAtual != timeIndicador)
        {
            timeIndicador = segundosAtual;
            // Times are read from the controller model's current Indicadores rather than from the
            // sender, and a null time counts as zero.
            Solribex.Mathematics.Model.Dimensions.Time.Second tempoTotal =
                (ModeloAplicacaoControladorVeiculoGuia.Indicadores.TempoTranslado ?? Solribex.Mathematics.Model.Dimensions.Time.Second.Zero) +
                (ModeloAplicacaoControladorVeiculoGuia.Indicadores.TempoTrabalhando ?? Solribex.Mathematics.Model.Dimensions.Time.Second.Zero) +
                (ModeloAplicacaoControladorVeiculoGuia.Indicadores.TempoParado ?? Solribex.Mathematics.Model.Dimensions.Time.Second.Zero);

            // With no time counted yet every share is 0.00%, not 0 / 0.
            if (tempoTotal == Solribex.Mathematics.Model.Dimensions.Time.Second.Zero)
            {
                // All three numerators are zero here too, so each share gives 0 * 100 / 1 = 0.
                tempoTotal = new Solribex.Mathematics.Model.Dimensions.Time.Second(1);
            }

            // For example, 30 s travel, 60 s working and 10 s stopped give a total of 100 s, and
            // 30 * 100 / 100 = 30 for travel; the three shares add up to 100 apart from rounding.
            float enTransladoPorcentagem = (ModeloAplicacaoControladorVeiculoGuia.Indicadores.TempoTranslado ?? Solribex.Mathematics.Model.Dimensions.Time.Second.Zero).Value *
                                           100 /
                                           tempoTotal.Value;
            float trabalhadoPorcentagem = (ModeloAplicacaoControladorVeiculoGuia.Indicadores.TempoTrabalhando ?? Solribex.Mathematics.Model.Dimensions.Time.Second.Zero).Value *
                                          100 /
                                          tempoTotal.Value;
            float paradoPorcentagem = (ModeloAplicacaoControladorVeiculoGuia.Indicadores.TempoParado ?? Solribex.Mathematics.Model.Dimensions.Time.Second.Zero).Value * 100 / tempoTotal.Value;
            
            // The invariant culture keeps a dot as decimal separator whatever the device culture,
            // and F2 rounds to two decimals: 30 becomes "30.00%".
            EnTransladoPorcentagem = enTransladoPorcentagem.ToString("F2", CultureInfo.InvariantCulture) + "%";
            TrabalhadoPorcentagem = trabalhadoPorcentagem.ToString("F2", CultureInfo.InvariantCulture) + "%";
            ParadoPorcentagem = paradoPorcentagem.ToString("F2", CultureInfo.InvariantCulture) + "%";
        }
    }
}
