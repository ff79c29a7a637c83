// Stand-in for the host's device serial-number service: answers the serial-number query on the bus.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Aplicacao.Messaging.Requests;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Hosts;

/// <summary>
/// Answers <see cref="HandlerMensagemConsultarNumeroSerie.IdBus"/> with this device's serial
/// number, or with <see cref="AvisosNumeroSerie.Numero_Serie_Indisponivel"/> when the host has
/// none. Disposing it stops answering.
/// </summary>
public sealed class ServicoNumeroSerie : IDisposable
{
    private readonly string numeroSerie;
    private readonly IDisposable registro;

    public ServicoNumeroSerie(Bus bus, string numeroSerie)
    {
        this.numeroSerie = numeroSerie;
        registro = bus.RegisterRequestHandler(HandlerMensagemConsultarNumeroSerie.IdBus, Consultar);
    }

    private Task<Result<NumeroSerieDoDispositivo, AvisosNumeroSerie>> Consultar(Void pedido, CancellationToken cancellationToken)
    {
        var resultado = string.IsNullOrWhiteSpace(numeroSerie)
            ? Result<NumeroSerieDoDispositivo, AvisosNumeroSerie>.FromAvisos(AvisosNumeroSerie.Numero_Serie_Indisponivel)
            : Result<NumeroSerieDoDispositivo, AvisosNumeroSerie>.FromValue(new NumeroSerieDoDispositivo(numeroSerie.Trim()));
        return Task.FromResult(resultado);
    }

    public void Dispose() => registro.Dispose();
}
