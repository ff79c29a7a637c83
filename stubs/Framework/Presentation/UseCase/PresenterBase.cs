// Stand-in for the maker's presentation library: the presenter pairing a view with its screen model.
namespace Solribex.Presentation.View.UseCase;

/// <summary>
/// Holds the screen model that the container resolves, for <see cref="NavigationController"/> and the view.
/// </summary>
public class PresenterBase<TModel, TInput, TOutput>(TModel model)
    where TModel : PresentationModelBase<TInput, TOutput>
{
    public TModel Model { get; } = model ?? throw new ArgumentNullException(nameof(model));
}
