/*
 * Enumerates three selection states; Nenhum is zero, so it is the default value.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS
{
    public enum LabelSelectedConfigAntenaGps
    {
        Nenhum,
        CampoTextEsquerda,
        CampoTextDireita
    }
}
