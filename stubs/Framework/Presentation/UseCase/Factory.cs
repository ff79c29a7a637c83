// Stand-in for the maker's presentation library: a factory the container hands to screens.
using Microsoft.Extensions.DependencyInjection;

namespace Solribex.Presentation.View.UseCase;

/// <summary>
/// Creates a new <typeparamref name="T"/> on each <see cref="Create"/>.
/// </summary>
public class Factory<T>
{
    private readonly Func<T> create;

    /// <summary>
    /// The constructor the container uses: each <see cref="Create"/> resolves <typeparamref name="T"/> from it.
    /// </summary>
    public Factory(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        create = () => services.GetRequiredService<T>();
    }

    public T Create() => create();
}
