/*
 * Drives a vehicle's section configuration screen. One command pushes a child presenter seeded
 * with the current section count and width. The other applies the edited parameters, builds one
 * width entry per section and passes them to the device repository. Editable parameters, identity
 * and the controller come from the base class's controller model, and the screen navigates back
 * after either repository outcome.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo
{
    public class ModeloApresentacaoConfiguracaoSecao : ModeloApresentacaoConfiguracaoVeiculo<ModeloAplicacaoControladorVeiculoGuia>, IDisposable
    {
        /// <summary>
        /// Builds the child section-list presenter, which takes a (section count, width) tuple and
        /// returns nothing.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecaoListaSecao, Tuple<Int32, Single>, Void>> fabricaConfiguracaoSecaoVeiculo;
        private PresenterBase<ModeloApresentacaoConfiguracaoSecaoListaSecao, Tuple<Int32, Single>, Void> apresentacaoConfiguracaoSecaoVeiculo;
        /// <summary>
        /// Stays at 5 until a non-null section width is read when the child screen is opened.
        /// </summary>
        private  Single distanciaDasSessoes = 5;
        private  ICommand comandoConfirmar;

        public ModeloApresentacaoConfiguracaoSecao(Bus bus, MessageDialog messageDialog,
            SynchronizationContext synchronizatonContext, NavigationController navigationController,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecaoListaSecao, Tuple<Int32, Single>, Void>> fabricaConfiguracaoSecaoVeiculo,
            ModeloAplicacaoControladorVeiculoGuia modeloAplicacaoControladorVeiculo)
            : base(bus, messageDialog,
                synchronizatonContext, navigationController, modeloAplicacaoControladorVeiculo)
        {
            ComandoConfirmar = new SynchronizedCommand(TaskConfirmar);
            ExibirConfiguracaoSecaoVeiculo = new SynchronizedCommand(TarefaExibirConfiguracaoSecaoVeiculo);

            this.fabricaConfiguracaoSecaoVeiculo = fabricaConfiguracaoSecaoVeiculo;
            // Created eagerly here, so the null check before navigation only matters if this field
            // is later cleared.
            apresentacaoConfiguracaoSecaoVeiculo = fabricaConfiguracaoSecaoVeiculo.Create();
        }
        public SynchronizedCommand ExibirConfiguracaoSecaoVeiculo
        {
            get;
        }

        public Single DistanciaDasSessoes
        {
            get => distanciaDasSessoes;
            set
            {
                if (distanciaDasSessoes == value)
                    return;
                distanciaDasSessoes = value;
                OnPropertyChanged(nameof(DistanciaDasSessoes));
            }
        }
        public ICommand ComandoConfirmar
        {
            get => comandoConfirmar;
            set
            {
                if (Equals(comandoConfirmar, value))
                    return;
                comandoConfirmar = value;
                OnPropertyChanged(nameof(ComandoConfirmar));
            }
        }

        public async Task TaskConfirmar()
        {
            // QuantidadeDeSecoes is nullable, so a null count makes this comparison false and
            // falls through to the else branch, where it defaults to 3.
            if (ModeloAplicacaoControladorVeiculo.ParametrosEditavel.QuantidadeDeSecoes <= 0)
            {
                await MessageDialog.ShowAsync("Numero de seções é menor que 1", "Parametro Seções", EventLevel.Error, MessageDialogResult.Ok);
            }
            else
            {
                CancellationToken cancellationToken = CancellationToken.None;
                // Applies the edited parameters through the controller model, then pauses one
                // second before they are read back below.
                ModeloAplicacaoControladorVeiculo.ComandoAlteraParametro.Execute(null);
                await Task.Delay(1000, cancellationToken).WithSync();
                // Missing values default to 3 sections of 1.5 m. For example, a count of 4 with
                // width 0.5 m yields an array of four 0.5 m entries.
                Int32 seccoesVeiculo = ModeloAplicacaoControladorVeiculo.ParametrosEditavel.QuantidadeDeSecoes ?? 3;

                Metre medidaSecao = ModeloAplicacaoControladorVeiculo.ParametrosEditavel.LarguraDasSecoes ?? new Metre(1.5);

                Metre[] medidaDesejada = new Metre[seccoesVeiculo];

                for (int i = 0; i < seccoesVeiculo; i++)
                {
                    medidaDesejada[i] = medidaSecao;
                }
                // The device identity fills both identity arguments, and the controller type value
                // is cast to the vehicle controller type identity.
                Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando> result = await RepositorioDispositivoControlandoVeiculo.ObterOuInicializar(Bus,
                    ModeloAplicacaoControladorVeiculo.Identidade.IdentidadeDispositivo,
                    ModeloAplicacaoControladorVeiculo.Identidade.IdentidadeDispositivo,
                    (Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador.IdentidadeTipoControladorVeiculo)ModeloAplicacaoControladorVeiculo.IdentidadeTipoControlador.Valor, medidaDesejada, cancellationToken).WithSync();
                // On success the controller is restarted, and on failure the warnings are shown as
                // text. Either way the screen then navigates back.
                if (result.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoVeiculo> _, out AvisosDispositivoControlando erro))
                {
                    await this.ReiniciarControlador(cancellationToken);
                }
                else
                {
                    await MessageDialog.ShowAsync(erro.ToString(), "Erro", EventLevel.Error, MessageDialogResult.Ok);
                }
                Voltar.Execute(null);
            }
        }
        /// <summary>
        /// Refreshes the displayed width, then pushes the child presenter with the section count (1
        /// if unset, unlike the 3 used on confirm) and that width.
        /// </summary>
        protected async Task TarefaExibirConfiguracaoSecaoVeiculo()
        {
            if (ModeloAplicacaoControladorVeiculo.ParametrosEditavel.LarguraDasSecoes != null)
            {
                // The Metre value is narrowed to Single, so 1.5 m becomes 1.5f.
                DistanciaDasSessoes = (Single)ModeloAplicacaoControladorVeiculo.ParametrosEditavel.LarguraDasSecoes.Value.Value;
            }
            Tuple<Int32, Single> dados = new Tuple<Int32, Single>(ModeloAplicacaoControladorVeiculo.ParametrosEditavel.QuantidadeDeSecoes ?? 1, DistanciaDasSessoes);
            if (apresentacaoConfiguracaoSecaoVeiculo == null)
                apresentacaoConfiguracaoSecaoVeiculo = fabricaConfiguracaoSecaoVeiculo.Create();
            await NavigationController.PushAsync(apresentacaoConfiguracaoSecaoVeiculo, dados).WithSync();
        }

        /// <summary>
        /// Spins synchronously until Controlador is null or two seconds pass, returning an already
        /// completed task holding true or false respectively.
        /// </summary>
        private Task<Boolean> WaitForControladorBeNull()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            while (ModeloAplicacaoControladorVeiculo.Controlador != null)
            {
                if (stopwatch.Elapsed > TimeSpan.FromSeconds(2))
                {
                    return Task.FromResult(false);
                }
            }

            return Task.FromResult(true);
        }
    }
}
