using System.Threading.Tasks;
using System.Windows.Input;
using PropertyChanged;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

/// <summary>
/// Representa as informações de um botão na interface do usuário.
/// Contém propriedades para aparência, texto, ícone e comando executado quando o botão é clicado.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class BotaoDireitaInfo3D(
    string nomeBotao,
    System.Func<Task> commandAction,
    string iconSvgGeometry = "",
    string text = "",
    string textMargin = "",
    double textFontSize = 30.0,
    string iconMargin = "",
    double iconWidth = 50.0,
    double iconHeight = 50.0,
    bool isVisible = true,
    bool isEnabled = true)
{
    /// <summary>
    /// The button's name is fixed when the object is built and has no setter, like every other
    /// property here except IsEnabled. IsEnabled is therefore the only value bound views can see
    /// change after construction, and it is the one PropertyChanged.Fody has a setter to weave
    /// notification into. The command is also created once per instance from the given delegate, so
    /// swapping the action means building a new button rather than changing this one. Text size and
    /// icon dimensions default to 30 and 50 by 50 when the caller passes nothing.
    /// </summary>
    public string NomeBotao {get;} = nomeBotao;


    /// <summary>
    /// A geometria do ícone no formato de string, usado para exibir ícones vetoriais (SVG).
    /// </summary>
    public string IconSvgGeometry {get;} = iconSvgGeometry;

    /// <summary>
    /// O texto a ser exibido no botão ou ao lado do ícone. Pode ser uma descrição curta da função do botão.
    /// </summary>
    public string Text {get;} = text;

    /// <summary>
    /// Comando a ser executado quando o botão for clicado. Utiliza a implementação de 
    /// <see cref="SynchronizedCommand"/> para sincronizar a execução do comando.
    /// </summary>
    public ICommand Command { get; } = new SynchronizedCommand(commandAction, SynchronizationBehavior.Discard, true);

    /// <summary>
    /// Margem entre o texto e os outros componentes do botão. Pode ser usado para ajustar o espaçamento visual do texto.
    /// </summary>
    public string TextMargin {get;} = textMargin;

    /// <summary>
    /// Tamanho da fonte do texto exibido no botão. Controla a legibilidade do texto.
    /// </summary>
    public double TextFontSize {get;} = textFontSize;

    /// <summary>
    /// Margem entre o ícone e outros componentes do botão. Controla o espaçamento visual do ícone.
    /// </summary>
    public string IconMargin {get;} = iconMargin;

    /// <summary>
    /// Largura do ícone exibido no botão. Controla o tamanho visual do ícone.
    /// </summary>
    public double IconWidth {get;} = iconWidth;

    /// <summary>
    /// Altura do ícone exibido no botão. Controla o tamanho visual do ícone.
    /// </summary>
    public double IconHeight {get;} = iconHeight;

    /// <summary>
    /// Propriedade que determina se o botão será visível na interface do usuário.
    /// </summary>
    public bool IsVisible {get;} = isVisible;

    /// <summary>
    /// Propriedade que determina se o botão está habilitado ou desabilitado para interação.
    /// </summary>
    public bool IsEnabled {get; set;} = isEnabled;
}
