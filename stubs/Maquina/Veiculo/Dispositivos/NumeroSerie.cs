// Stand-in for the program's capacity messages: the device serial-number query.
using Solribex.Framework.Aplicacao.Messaging.Requests;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos
{
    /// <summary>Names the query for this device's serial number.</summary>
    public static class HandlerMensagemConsultarNumeroSerie
    {
        public static RequestId<Void, Result<NumeroSerieDoDispositivo, AvisosNumeroSerie>> IdBus { get; } = new("ConsultarNumeroSerie");
    }

    public enum AvisosNumeroSerie
    {
        Todos_Ok = 0,
        Numero_Serie_Indisponivel
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    /// <summary>The device serial number; <see cref="ToString"/> gives its text.</summary>
    public sealed class NumeroSerieDoDispositivo(string valor)
    {
        public override string ToString() => valor;
    }
}
