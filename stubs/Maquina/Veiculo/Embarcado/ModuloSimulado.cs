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
    /// Closes (<see cref="Abrir"/> false) or opens (true) the precise serial receiver of the device on
    /// <see cref="Porta"/> at <see cref="Baudrate"/>. The set-up flag and the antenna are taken but not
    /// kept: the vehicle controller does not model the receiver's set-up.
    /// </summary>
    public class AlterarSensorPosicaoPrecisoSerial : IRequest<AvisosComponenteSimulado>
    {
        public AlterarSensorPosicaoPrecisoSerial(
            IdentidadeDispositivo dispositivo,
            bool abrir,
            string porta,
            uint baudrate,
            bool configurarReceptor,
            TipoSensorPosicao antena)
        {
            Dispositivo = dispositivo;
            Abrir = abrir;
            Porta = porta;
            Baudrate = baudrate;
        }

        public IdentidadeDispositivo Dispositivo { get; }

        public bool Abrir { get; }

        public string Porta { get; }

        public uint Baudrate { get; }
    }
}
