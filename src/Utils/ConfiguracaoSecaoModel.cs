/*
 * Section settings that add a zero-based index and a colour to ConfiguracaoSecao. The base
 * receives a one-based LocalControlador value, and the first constructor also passes a label, so
 * index 2 gives "Seção 3".
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

using System.Drawing;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;

public class ConfiguracaoSecaoModel : ConfiguracaoSecao
{
    public ConfiguracaoSecaoModel(
        int indiceSecao,
        float distancia,
        Color color) : base((LocalControlador)indiceSecao + 1, distancia, $"Seção {indiceSecao + 1}", false)
    {
        IndiceSecao = indiceSecao;
        Cor = color;
    }

    public ConfiguracaoSecaoModel(
        int indiceSecao,
        Color color) : base((LocalControlador)indiceSecao + 1, 0, string.Empty, false)
    {
        IndiceSecao = indiceSecao;
        Cor = color;
    }

    public int IndiceSecao { get; set; }

    public Color Cor { get; set; }
}
