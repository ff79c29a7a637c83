/*
 * Adds nothing to the generic vehicle configuration presentation model except fixing its
 * controller type to ModeloAplicacaoControladorVeiculoGuia and forwarding its dependencies.
 */
using System;
using System.Threading;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo
{
    public class ModeloApresentacaoConfiguracaoImplemento: ModeloApresentacaoConfiguracaoVeiculo<ModeloAplicacaoControladorVeiculoGuia>, IDisposable
    {
        /// <summary>
        /// All five arguments go unchanged to the base constructor, so any setup or null handling
        /// happens there.
        /// </summary>
        public ModeloApresentacaoConfiguracaoImplemento(Bus bus, MessageDialog messageDialog,
            SynchronizationContext synchronizatonContext,
            NavigationController navigationController, ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculo)
            : base(bus, messageDialog, synchronizatonContext,
            navigationController, modeloAplicacaoControladorVeiculo)
        {
        }

    }
}
