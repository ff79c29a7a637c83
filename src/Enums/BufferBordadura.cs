/*
 * Lists three positions; Esquerda is zero and therefore the default value.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Enums
{
    public enum BufferBordadura
    {
        Esquerda, Centro, Direita
    }
}
