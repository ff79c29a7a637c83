// Stand-in for the program's screen base: a screen model with the host services and a back command.
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>
/// A screen model that holds the bus, the dialog, the view's synchronization context and the
/// navigation stack. <see cref="Voltar"/> takes this screen off the stack.
/// </summary>
public abstract class ModeloApresentacaoBase<TInput, TOutput> : PresentationModelBase<TInput, TOutput>, IDisposable
{
    private readonly SynchronizedCommand voltar;

    protected ModeloApresentacaoBase(Bus bus, MessageDialog messageDialog,
        SynchronizationContext synchronizationContext, NavigationController navigationController)
    {
        Bus = bus;
        MessageDialog = messageDialog;
        SynchronizationContext = synchronizationContext;
        NavigationController = navigationController;
        voltar = new SynchronizedCommand(TaskVoltar);
    }

    public ICommand Voltar => voltar;

    protected Bus Bus { get; }

    protected MessageDialog MessageDialog { get; }

    protected SynchronizationContext SynchronizationContext { get; }

    protected NavigationController NavigationController { get; }

    public void Dispose()
    {
        voltar.Dispose();
    }

    /// <summary>By default the hardware back button does what <see cref="Voltar"/> does.</summary>
    protected virtual void VoltarComBackButtonPress() => Voltar.Execute(null);

    protected override Task OnRunStarting(TInput input) => Task.CompletedTask;

    protected override Task OnRunFinishing() => Task.CompletedTask;

    private Task TaskVoltar() => NavigationController.PopAsync(this);
}
