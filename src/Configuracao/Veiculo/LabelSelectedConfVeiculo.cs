/*
 * Selectable vehicle configuration labels; Nenhum, the first member, is the default value.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo
{
    public enum LabelSelectedConfVeiculo
    {
        Nenhum,
        Maxima,
        Minima,
        DistanciaCm,
        DistanciaM
    }
}
