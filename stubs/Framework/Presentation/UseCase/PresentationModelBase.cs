// Stand-in for the maker's presentation library: the base of every screen model.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solribex.Presentation.View.UseCase;

/// <summary>
/// A screen model run by <see cref="NavigationController"/>: a push runs <see cref="OnRunStarting"/> with the
/// screen's input, a pop (or <see cref="Finish"/>) runs <see cref="OnRunFinishing"/>.
/// </summary>
public abstract class PresentationModelBase<TInput, TOutput> : INotifyPropertyChanged
{
    protected PresentationModelBase()
    {
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The controller whose stack holds this screen, null while it is not shown.</summary>
    internal NavigationController? Navegacao { get; set; }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected abstract Task OnRunStarting(TInput input);

    protected abstract Task OnRunFinishing();

    /// <summary>
    /// Ends the run with <paramref name="output"/>: the controller that pushed this screen pops it.
    /// Does nothing when the screen is not shown.
    /// </summary>
    protected Task Finish(TOutput output)
    {
        var navegacao = Navegacao;
        return navegacao is null ? Task.CompletedTask : navegacao.PopAsync(this);
    }

    internal Task IniciarExecucao(TInput input) => OnRunStarting(input);

    internal Task FinalizarExecucao() => OnRunFinishing();
}
