/*
 * Supplies an immutable container builder with three singleton registrations, one for each vehicle
 * application-model controller type, produced by an iterator and handed to the base constructor.
 */
using System.Collections.Generic;
using Solribex.Infraestrutura.Dependency;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.DependencyInversion;

/// <summary>
/// Registra no container os tipos da camada ModeloAplicacao/Veiculo.
/// </summary>
public sealed class ControladorModeloAplicacaoVeiculoRegistration
    : ImmutableContainerBuilder
{
    /// <summary>
    /// The sequence passed to the base is lazy, so no registration is created until that sequence
    /// is enumerated.
    /// </summary>
    public ControladorModeloAplicacaoVeiculoRegistration() : base(GetRegistrations())
    {
    }

    /// <summary>
    /// Yields, in order, singleton registrations for the Nenhum, Guia and Piloto controllers; each
    /// enumeration creates fresh registration objects.
    /// </summary>
    private static IEnumerable<ContainerRegistration> GetRegistrations()
    {
        yield return CreateSingleton<
            Maquina.Controladores.ModeloAplicacao.Veiculo
                .ModeloAplicacaoControlador.ModeloAplicacaoControladorVeiculoNenhum>();
        
        yield return CreateSingleton<
            Maquina.Controladores.ModeloAplicacao.Veiculo
                .ModeloAplicacaoControlador.ModeloAplicacaoControladorVeiculoGuia>();
        
        yield return CreateSingleton<
            Maquina.Controladores.ModeloAplicacao.Veiculo
                .ModeloAplicacaoControlador.ModeloAplicacaoControladorVeiculoPiloto>();
    }
}
