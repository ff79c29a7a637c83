/*
 * Holds the display data for one button: name, text, image bytes and visibility. It also wraps the
 * given action in a SynchronizedCommand with QueueEnqueue behaviour. The PropertyChanged attribute
 * adds change notification to the settable properties.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using PropertyChanged;
using Solribex.Presentation.View;
using Void = Solribex.Void;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

[AddINotifyPropertyChangedInterface]
public class BotaoDireitaInfo(
    string nomeBotao,
    string text,
    IEnumerable<byte> sourceImage,
    Action commandAction,
    bool isVisible)
{

    public string NomeBotao { get; set; } = nomeBotao;

    public string Text { get; set; } = text;

    public IEnumerable<byte> SourceImage { get; set; } = sourceImage;

    /// <summary>
    /// The command is built once from the constructor's action, and the action is not stored
    /// anywhere else.
    /// </summary>
    public ICommand Command { get; set; } = new SynchronizedCommand(commandAction, SynchronizationBehavior.QueueEnqueue);

    public bool IsVisible { get; set; } = isVisible;
}
