/*
 * Assigns fixed map legends to each device's telemetry collections as devices appear in a
 * monitored collection. SetMonitorDispositivos stores the monitor and hooks its per-application
 * device collection. For every device added or replaced, the handler then points the device's
 * alarm, point, intermittent and continuous collections, and their summarised variants, at the
 * legend instances held in readonly fields. Those legends are created once per presentation model,
 * so all devices handled by one instance share the same legend objects. The run hooks do nothing,
 * so nothing happens until SetMonitorDispositivos is called.
 */
using System.Collections.Specialized;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Mapa.Mapeamento;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados;

public class ModeloApresentacaoConfiguracaoDadosMapaTrabalho: PresentationModelBase<Void, Void>
{
    private readonly LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Red, new Paint(1.0F, Colors.Red));
    private readonly LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Blue, new Paint(1.0F, Colors.Blue));
    private readonly LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new Paint(1.0F, Colors.Yellow));
    /// <summary>
    /// The summarised continuous legend shares its fill colour with the full one below; the two
    /// differ only in the first component of the paint colour.
    /// </summary>
    private readonly LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0.0F, new Color(0, 118, 253, 158)));
    private readonly LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0.0F, new Color(150, 118, 253, 158)));
    
    private MonitorDispositivos monitorDispositivos;
    private ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia;

    public ModeloApresentacaoConfiguracaoDadosMapaTrabalho(ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculoGuia)
    {
        ModeloAplicacaoControladorVeiculoGuia = modeloAplicacaoControladorVeiculoGuia;
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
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

    /// <summary>
    /// Calling this again with the same monitor attaches the handler only once, because it is
    /// removed before it is added. Devices already in the collection at that moment get no legends;
    /// only later Add and Replace notifications set them. A null monitor is stored and nothing is
    /// subscribed.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        MonitorDispositivos = monitorDispositivos;
        if (MonitorDispositivos != null)
        {
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao
                               .CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada;
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao
                               .CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada;
        }
    }

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoMudada(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Remove and Reset notifications carry no new items and stop here. Move passes this check
        // but matches no case below, so only Add and Replace reach the loop.
        if (e.NewItems == null) return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // The foreach casts every new item to DispositivoTrabalhandoPorAplicacao, so an
                // item of another type would throw here. Point and intermittent collections share
                // one legend with their summarised variants, while continuous has its own
                // summarised legend.
                foreach (DispositivoTrabalhandoPorAplicacao dispositivoTrabalhandoPorAplicacao in e.NewItems)
                {
                    dispositivoTrabalhandoPorAplicacao.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispositivoTrabalhandoPorAplicacao.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    dispositivoTrabalhandoPorAplicacao.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    dispositivoTrabalhandoPorAplicacao.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    dispositivoTrabalhandoPorAplicacao.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    dispositivoTrabalhandoPorAplicacao.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    dispositivoTrabalhandoPorAplicacao.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }

                break;
        }
    }
    
    protected override Task OnRunStarting(Void input) => Task.CompletedTask;

    protected override Task OnRunFinishing() => Task.CompletedTask;
}
