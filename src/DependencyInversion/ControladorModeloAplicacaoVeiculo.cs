/*
 * Builds the fixed dependency container for this vehicle application-model assembly. The
 * constructor passes the sequence from GetRegistrations through WithAbstractions and hands the
 * result to the ImmutableContainerBuilder base. After that the set of services cannot change. Each
 * controller and presentation model is registered with CreateSingleton. The light bar model's
 * constructor takes the guide controller, so that dependency must be registered here too.
 */
using System.Collections.Generic;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.MeuAplicativo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Dados;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;
using Solribex.Infraestrutura.Dependency;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.DependencyInversion;
public sealed class ControladorModeloAplicacaoVeiculo : ImmutableContainerBuilder
{
    /// <summary>
    /// Static because a base constructor argument cannot use instance members. Adding a service
    /// means adding a yield below, not changing this call.
    /// </summary>
    public ControladorModeloAplicacaoVeiculo() : base(ContainerRegistrationExtensions.WithAbstractions(GetRegistrations()))
    {
    }

    /// <summary>
    /// An iterator method: none of the CreateSingleton calls run until the sequence is enumerated.
    /// Enumerating it a second time runs them again.
    /// </summary>
    private static IEnumerable<ContainerRegistration> GetRegistrations()
    {
        // aqui devem ficar os serviços obrigatórios por esta dll //
        yield return CreateSingleton<ModeloAplicacaoControladorVeiculoNenhum>();
        // Also required by ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo, whose constructor
        // takes this type. Removing this line would leave that model without its dependency.
        yield return CreateSingleton<ModeloAplicacaoControladorVeiculoGuia>();
        yield return CreateSingleton<ModeloAplicacaoControladorVeiculoPiloto>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoVeiculoVeiculo>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoInformacoesGps>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSecaoVeiculo>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSecaoListaSecao>();
        // Its constructor needs the guide controller registered above.
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoInformacaoAplicacao>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoInformacaoSistema>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoDadosMapaTrabalho>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoRelatorio>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoIndicadores>();
        yield return CreateSingleton<ModeloApresentacaoListaDeAlarmesHidraulico>();
        yield return CreateSingleton<ModeloApresentacaoTelaSelecaoInstalacaoVeiculo>();
        yield return CreateSingleton<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo>();
        yield return CreateSingleton<ModeloApresentacaoTelaSelecaoConfiguracaoGps>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSecao>();
        yield return CreateSingleton<ModeloApresentacaoConfiguracoesGps>();
    }
}
