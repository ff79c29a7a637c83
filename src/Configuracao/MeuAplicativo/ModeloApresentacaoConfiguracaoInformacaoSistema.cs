/*
 * Shows the device serial number: the constructor starts a bus request for it, and when a
 * successful reply arrives the result is stored and its text published through
 * NumeroSerieDispositivo. Until then, or if the request fails, the property stays an empty string.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Aplicacao.Messaging.Requests;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.MeuAplicativo;
public class ModeloApresentacaoConfiguracaoInformacaoSistema : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private NumeroSerieDoDispositivo? numeroSerieDispositivo;
    private string numeroSerieString = string.Empty;

    public ModeloApresentacaoConfiguracaoInformacaoSistema(Bus bus)
    {
        this.bus = bus;
        // Not awaited: the constructor returns before the reply, so the serial number fills in
        // later via PropertyChanged.
        this.GetNumeroDeSerieDispositivo();
    }

    public string NumeroSerieDispositivo
    {
        get => this.numeroSerieString;
        private set
        {
            if (string.Equals(this.numeroSerieString, value, StringComparison.Ordinal))
            {
                return;
            }

            this.numeroSerieString = value;
            this.OnPropertyChanged(nameof(this.NumeroSerieDispositivo));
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
    private async void GetNumeroDeSerieDispositivo()
    {
        // ConfigureAwait(false) lets the rest of the method resume on a thread-pool thread, so the
        // property change below may be raised off the caller's thread.
        var resultadoObtencaoConfiguracao = await RequestExtensions.HandleAsync(
            this.bus, HandlerMensagemConsultarNumeroSerie.IdBus, Void.Value).ConfigureAwait(false);

        // On error the warnings are discarded and nothing is updated.
        if (resultadoObtencaoConfiguracao.IsError(out var numeroSerie, out var avisos))
        {
            return;
        }

        this.numeroSerieDispositivo = numeroSerie;
        this.NumeroSerieDispositivo = numeroSerie.ToString();
    }
}
