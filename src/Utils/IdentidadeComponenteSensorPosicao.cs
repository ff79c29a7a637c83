/*
 * Enumerates ten identities plus Nenhum, each stored in one byte; Nenhum is zero and the default.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils
{
    public enum IdentidadeComponenteSensorPosicao : byte
    {
        Nenhum,
        /// <summary>
        /// From here the members come in pairs, a plain one then its Preciso one.
        /// </summary>
        SensorPosicaoManual,
        SensorPosicaoPrecisoManual,
        SensorPosicaoArquivo,
        SensorPosicaoPrecisoArquivo,
        SensorPosicaoFligthGear,
        SensorPosicaoPrecisoFligthGear,
        SensorPosicaoInterno,
        SensorPosicaoPrecisoInterno,
        SensorPosicaoSerial,
        SensorPosicaoPrecisoSerial
    }
}
