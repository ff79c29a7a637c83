/*
 * Presentation model for configuring a vehicle controller: it holds the vehicle application model,
 * binds the Confirmar command to saving the controller parameters, and can restart the controller.
 * A restart first finalizes the controller, then waits up to two seconds for its Controlador
 * property to become null. If that happens, it pauses one second and initializes the controller
 * again. Otherwise it tells the user the app will close, runs the model's finalize command and
 * ends the process.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Veiculo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo
{
    public partial class ModeloApresentacaoConfiguracaoVeiculo<TConfig> :
        ModeloApresentacaoConfiguracaoControlador,
        IDisposable
        where TConfig : ModeloAplicacaoControladorVeiculo
    {
        private readonly Bus bus;
        private readonly IDisposable disposable;
        private GeoPolyLine2D lastLinhaAb = GeoPolyLine2D.Zero;

        public ModeloApresentacaoConfiguracaoVeiculo(Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizatonContext,
            NavigationController navigationController,
            TConfig modeloAplicacaoControladorVeiculo)
         : base(bus, messageDialog, synchronizatonContext, navigationController)
        {
            this.bus = bus;

            this.ModeloAplicacaoControladorVeiculo = modeloAplicacaoControladorVeiculo;

            // Confirmar runs TaskSalvarParametrosConfiguracaoControlador through a
            // SynchronizedCommand with SynchronizationBehavior.Post.
            this.Confirmar = new SynchronizedCommand(this.TaskSalvarParametrosConfiguracaoControlador, SynchronizationBehavior.Post, true);

            this.disposable?.Dispose();
            // The container is disposed in Dispose, before the base class is disposed.
            this.disposable = new ImmutableDisposableContainer();
        }

        public TConfig ModeloAplicacaoControladorVeiculo { get; }

        public void Dispose()
        {
            // Releases this class's own resources before the base class releases its own.
            this.disposable?.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Needs no startup work, so it returns an already completed task.
        /// </summary>
        protected override Task Inicializando(Void input)
        {
            return Task.CompletedTask;
        }

        protected async Task ReiniciarControlador(CancellationToken cancellationtoken)
        {
            await this.ModeloAplicacaoControladorVeiculo.FinalizarControlador();

            // The result is false when Controlador is still set after two seconds.
            var controladorVeiculoNull = await WaitForControladorBeNull();

            if (controladorVeiculoNull)
            {
                // Cancelling the token throws from Task.Delay, so InicializarControlador is not
                // called.
                await Task.Delay(1000, cancellationtoken).WithSync();

                await ModeloAplicacaoControladorVeiculo.InicializarControlador();
            }
            else
            {
                // Reached only when the controller did not clear in time; the user must
                // acknowledge before shutdown.
                await this.MessageDialog.ShowAsync("O aplicativo vai ser fechado para salvar nova configuração",
                    "Fechando Aplicativo",
                    EventLevel.Information,
                    MessageDialogResult.Ok).WithSync();

                this.ModeloAplicacaoControladorVeiculo.ComandoFinalizar.Execute(null);

                Environment.Exit(0);

                await this.Finish(Void.Value).WithSync();
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread and returns a task that has already completed.
        /// For example, if Controlador is still non-null once 2.1 seconds have elapsed, it returns
        /// false.
        /// </summary>
        private Task<bool> WaitForControladorBeNull()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Controlador is read again on every pass, with no wait between checks.
            while (this.ModeloAplicacaoControladorVeiculo.Controlador != null)
            {
                if (stopWatch.Elapsed > TimeSpan.FromSeconds(2))
                {
                    return Task.FromResult(false);
                }
            }

            return Task.FromResult(true);
        }
    }
}
