// Stand-in for the maker's container library: a fixed set of registrations built into a Microsoft.Extensions.DependencyInjection provider.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Infraestrutura.Dependency;

/// <summary>
/// Holds registrations fixed at construction. <see cref="Build"/> adds them to the host's services with
/// <see cref="Factory{T}"/> and <see cref="PresenterBase{TModel, TInput, TOutput}"/>, so a screen's
/// <c>Factory&lt;PresenterBase&lt;M, I, O&gt;&gt;</c> creates a presenter over the container's <c>M</c>.
/// </summary>
public abstract class ImmutableContainerBuilder
{
    private readonly ContainerRegistration[] registrations;

    protected ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations)
    {
        ArgumentNullException.ThrowIfNull(registrations);
        this.registrations = registrations.ToArray();
    }

    public IReadOnlyList<ContainerRegistration> Registrations => registrations;

    protected static ContainerRegistration CreateSingleton<T>() where T : class =>
        new(typeof(T), typeof(T), ServiceLifetime.Singleton);

    /// <summary>
    /// Adds the registrations, <c>Factory&lt;&gt;</c> and <c>PresenterBase&lt;,,&gt;</c> (both transient) to
    /// <paramref name="hostServices"/> and returns the provider built from it.
    /// </summary>
    public IServiceProvider Build(IServiceCollection hostServices)
    {
        ArgumentNullException.ThrowIfNull(hostServices);
        foreach (var registro in registrations)
        {
            if (registro.ServiceType == registro.ImplementationType)
            {
                hostServices.Add(new ServiceDescriptor(registro.ServiceType, registro.ImplementationType, registro.Lifetime));
                continue;
            }

            // An abstraction resolves to the instance of its implementation, which is registered once for itself.
            hostServices.TryAdd(new ServiceDescriptor(registro.ImplementationType, registro.ImplementationType, registro.Lifetime));
            var implementacao = registro.ImplementationType;
            hostServices.Add(new ServiceDescriptor(registro.ServiceType, provider => provider.GetRequiredService(implementacao), registro.Lifetime));
        }

        hostServices.TryAdd(ServiceDescriptor.Transient(typeof(Factory<>), typeof(Factory<>)));
        hostServices.TryAdd(ServiceDescriptor.Transient(typeof(PresenterBase<,,>), typeof(PresenterBase<,,>)));
        return hostServices.BuildServiceProvider();
    }
}
