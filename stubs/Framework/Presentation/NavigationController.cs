// Stand-in for the maker's presentation library: the stack of screens the host shows.
using Solribex.Presentation.View.UseCase;

namespace Solribex.Presentation.View;

/// <summary>
/// A stack of screen models. A push runs the model's OnRunStarting with its input and makes it current;
/// a pop runs OnRunFinishing and goes back one screen.
/// </summary>
public class NavigationController
{
    private readonly object gate = new();
    private readonly List<object> pilha = new();
    private readonly HashSet<object> iniciando = new(ReferenceEqualityComparer.Instance);

    /// <summary>The current screen model, null when no screen is shown.</summary>
    public object? Current
    {
        get
        {
            lock (gate)
            {
                return pilha.Count == 0 ? null : pilha[^1];
            }
        }
    }

    public int Count
    {
        get
        {
            lock (gate)
            {
                return pilha.Count;
            }
        }
    }

    public Task PushAsync<TModel, TInput, TOutput>(PresenterBase<TModel, TInput, TOutput> presenter, TInput input)
        where TModel : PresentationModelBase<TInput, TOutput>
    {
        ArgumentNullException.ThrowIfNull(presenter);
        return Empilhar<TInput, TOutput>(presenter.Model, input);
    }

    public Task PushAsync<TModel, TOutput>(PresenterBase<TModel, Void, TOutput> presenter)
        where TModel : PresentationModelBase<Void, TOutput>
    {
        ArgumentNullException.ThrowIfNull(presenter);
        return Empilhar<Void, TOutput>(presenter.Model, Void.Value);
    }

    /// <summary>
    /// Runs the model's OnRunFinishing and removes it. The model must be the current screen; a model that
    /// is no longer shown (already popped) is left alone.
    /// </summary>
    public async Task PopAsync<TInput, TOutput>(PresentationModelBase<TInput, TOutput> model)
    {
        ArgumentNullException.ThrowIfNull(model);
        lock (gate)
        {
            var indice = pilha.FindLastIndex(item => ReferenceEquals(item, model));
            if (indice < 0)
            {
                return;
            }

            if (indice != pilha.Count - 1)
            {
                throw new InvalidOperationException($"{model.GetType().Name} is not the current screen.");
            }

            pilha.RemoveAt(indice);
            model.Navegacao = null;
        }

        await model.FinalizarExecucao().ConfigureAwait(true);
    }

    private async Task Empilhar<TInput, TOutput>(PresentationModelBase<TInput, TOutput> model, TInput input)
    {
        lock (gate)
        {
            if (pilha.Exists(item => ReferenceEquals(item, model)) || !iniciando.Add(model))
            {
                throw new InvalidOperationException($"{model.GetType().Name} is already shown.");
            }

            model.Navegacao = this;
        }

        try
        {
            await model.IniciarExecucao(input).ConfigureAwait(true);
            lock (gate)
            {
                pilha.Add(model);
            }
        }
        catch
        {
            lock (gate)
            {
                model.Navegacao = null;
            }

            throw;
        }
        finally
        {
            lock (gate)
            {
                iniciando.Remove(model);
            }
        }
    }
}
