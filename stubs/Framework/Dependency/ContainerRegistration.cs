// Stand-in for the maker's container library: one registration of a service.
using Microsoft.Extensions.DependencyInjection;

namespace Solribex.Infraestrutura.Dependency;

/// <summary>
/// A service type, the type that implements it, and its lifetime. When the two types differ the service
/// resolves to the instance registered for the implementation type.
/// </summary>
public sealed class ContainerRegistration
{
    public ContainerRegistration(Type serviceType, Type implementationType, ServiceLifetime lifetime)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        ArgumentNullException.ThrowIfNull(implementationType);
        if (!serviceType.IsAssignableFrom(implementationType))
        {
            throw new ArgumentException($"{implementationType.FullName} does not implement {serviceType.FullName}.", nameof(implementationType));
        }

        ServiceType = serviceType;
        ImplementationType = implementationType;
        Lifetime = lifetime;
    }

    public Type ServiceType { get; }

    public Type ImplementationType { get; }

    public ServiceLifetime Lifetime { get; }

    public override string ToString() => $"{ServiceType.Name} -> {ImplementationType.Name} ({Lifetime})";
}
