// Stand-in for the program's embedded-component messages: the components the vehicle controller runs and the receiver command.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado
{
    /// <summary>The reply of a component command.</summary>
    public enum AvisosComponenteSimulado
    {
        Todos_Ok = 0,
        Dispositivo_Nao_Encontrado,
        Porta_Nao_Encontrada,
        Baudrate_Invalido,
        Componente_Ja_Aberto,
        Componente_Nao_Aberto
    }

    public static class FabricaIdentidadeComponente
    {
        /// <summary>The precise position sensor on a serial port.</summary>
        public static readonly IdentidadeComponente SensorPosicaoPrecisoSerial = new(10);
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloBasico
{
    /// <summary>
    /// Closes (<paramref name="abrir"/> false) or opens (true) the precise serial receiver of the
    /// device on <paramref name="porta"/> at <paramref name="baudrate"/>, for the antenna given.
    /// With <paramref name="configurarReceptor"/> the receiver is also set up for that antenna when
    /// it opens.
    /// </summary>
    public class AlterarSensorPosicaoPrecisoSerial(
        IdentidadeDispositivo dispositivo,
        bool abrir,
        string porta,
        uint baudrate,
        bool configurarReceptor,
        TipoSensorPosicao antena) : IRequest<AvisosComponenteSimulado>
    {
        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;

        public bool Abrir { get; } = abrir;

        public string Porta { get; } = porta;

        public uint Baudrate { get; } = baudrate;

        public bool ConfigurarReceptor { get; } = configurarReceptor;

        public TipoSensorPosicao Antena { get; } = antena;
    }
}
