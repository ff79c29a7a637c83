// Stand-in for the maker's container library: registering singletons under their abstractions too.
using Microsoft.Extensions.DependencyInjection;

namespace Solribex.Infraestrutura.Dependency;

public static class ContainerRegistrationExtensions
{
    /// <summary>
    /// Each registration, followed (for each singleton) by one registration per base class (except object)
    /// and per interface of its implementation type, all resolving to the same instance.
    /// </summary>
    public static IEnumerable<ContainerRegistration> WithAbstractions(this IEnumerable<ContainerRegistration> registrations)
    {
        ArgumentNullException.ThrowIfNull(registrations);
        return Expandir(registrations);
    }

    private static IEnumerable<ContainerRegistration> Expandir(IEnumerable<ContainerRegistration> registrations)
    {
        foreach (var registro in registrations)
        {
            yield return registro;
            if (registro.Lifetime != ServiceLifetime.Singleton)
            {
                continue;
            }

            var implementacao = registro.ImplementationType;
            for (var baseType = implementacao.BaseType; baseType is not null && baseType != typeof(object); baseType = baseType.BaseType)
            {
                if (baseType != registro.ServiceType)
                {
                    yield return new ContainerRegistration(baseType, implementacao, ServiceLifetime.Singleton);
                }
            }

            foreach (var interfaceType in implementacao.GetInterfaces())
            {
                if (interfaceType != registro.ServiceType)
                {
                    yield return new ContainerRegistration(interfaceType, implementacao, ServiceLifetime.Singleton);
                }
            }
        }
    }
}
