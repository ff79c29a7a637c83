/*
 * Enumerates three selection states whose zero value, Nenhum, is the default.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS
{
    public enum LabelSelectedConfigImplementoGps
    {
        Nenhum,
        TextoLabelCima,
        TextoLabelBaixo
    }
}
