// Stand-in for the program's embedded-component messages: the antenna type of the precise position receiver.
namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;

/// <summary>The receiver model and the satellite systems it is set to track.</summary>
public enum TipoSensorPosicao
{
    U_Blox_EVK_8_GNSS = 0,
    U_Blox_EVK_8_GPS_QZSS_SBAS,
    U_Blox_EVK_8_GLONASS,
    U_Blox_EVK_8_GPS,
    U_Blox_EVK_8_BeiDou,
    U_Blox_EVK_8_GPS_GLONASS,
    U_Blox_EVK_8_GPS_SBAS,
    U_Blox_EVK_8_GALILEO,
    U_Blox_EVK_8_GPS_BEIDOU,
    U_Blox_EVK_8_GPS_GALILEO,
    U_Blox_EVK_8_GLONASS_GALILEO_BEIDOU
}
