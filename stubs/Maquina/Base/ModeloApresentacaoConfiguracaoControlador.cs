// Stand-in for the program's screen base: a set-up screen opened for the controller types of an application.
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>
/// A controller set-up screen. It is pushed with the controller types it configures, keeps them
/// and then runs <see cref="Inicializando"/>.
/// </summary>
public class ModeloApresentacaoConfiguracaoControlador : ModeloApresentacaoBase<IdentidadeTipoControlador[], Void>
{
    protected ModeloApresentacaoConfiguracaoControlador(Bus bus, MessageDialog messageDialog,
        SynchronizationContext synchronizationContext, NavigationController navigationController)
        : base(bus, messageDialog, synchronizationContext, navigationController)
    {
    }

    public ICommand Confirmar { get; protected set; }

    /// <summary>The controller types this screen was opened for; empty before it runs.</summary>
    public IReadOnlyList<IdentidadeTipoControlador> IdentidadesTipoControlador { get; private set; } = [];

    protected virtual Task Inicializando(Void input) => Task.CompletedTask;

    protected override async Task OnRunStarting(IdentidadeTipoControlador[] input)
    {
        IdentidadesTipoControlador = input;
        await Inicializando(Void.Value);
    }
}
