// Stand-in for the program's application presentation: the header data of the menu views (a host service).
namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;

/// <summary>
/// The data the menu views show in their header. The host hands one in; the menus only pass it on
/// to their views.
/// </summary>
public class InformacaoHeader
{
}
