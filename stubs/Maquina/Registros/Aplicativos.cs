// Stand-in for the program's data types: the vehicle application's settings.
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos
{
    /// <summary>The interface language.</summary>
    public enum EnumIdioma
    {
        PortuguêsSudestePadrao = 0,
        PortuguêsSudestePadrao_Pacote_Acessibilidade,
        InglêsAmericanoPadrão,
        EspanholOestePadrão,
    }

    /// <summary>The vehicle device's application settings: language and the precise serial receiver.</summary>
    public sealed class ParametrosAplicativoVeiculo
    {
        public EnumIdioma Idioma { get; set; }

        public string? Porta { get; set; }

        public uint? Baudrate { get; set; }

        public TipoSensorPosicao? TipoAntena { get; set; }

        public ParametrosAplicativoVeiculo Clone() => (ParametrosAplicativoVeiculo)MemberwiseClone();
    }
}
