/*
 * Holds a GPS setup menu screen that leads to two sub-screens: GPS options and antenna offset. The
 * constructor builds one presenter per sub-screen from the injected factories and wires three
 * commands. Each button press pushes its presenter through the shared navigation controller, and
 * the back command pops this screen. OnRunStarting copies the incoming application and
 * controller-type pair into fields. The GPS options button later reads the controller type from
 * those fields, so what it sends depends on whether the run has started.
 */
using System;
using System.Windows.Input;
using Solribex.Framework;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS
{
    public class
        ModeloApresentacaoTelaSelecaoConfiguracaoGps : PresentationModelBase<
            Tuple<IdentidadeAplicativo, IdentidadeTipoControlador>, Void>
    {
        /// <summary>
        /// Shared by all three commands: Voltar pops through it and both button handlers push
        /// through it.
        /// </summary>
        private readonly NavigationController navigationController;

        /// <summary>
        /// Created once in the constructor, so every press of the GPS button pushes this same
        /// presenter instance rather than a fresh one.
        /// </summary>
        private readonly PresenterBase<ModeloApresentacaoConfiguracoesGps, IdentidadeTipoControlador[], Void>
            apresentacaoConfiguracoesGps;

        /// <summary>
        /// The antenna offset presenter takes no input, while the GPS options presenter takes the
        /// controller type as a one-element array.
        /// </summary>
        private readonly PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld, Void, Void>
            apresentacaoConfiguracaoDeslocamentoAntenaGps;

        /// <summary>
        /// Both identity fields start as default-constructed instances rather than null, so a GPS
        /// button press before OnRunStarting forwards a default controller type.
        /// </summary>
        private IdentidadeAplicativo identidadeAplicativo;
        private IdentidadeTipoControlador identidadeTipoControlador;

        /// <summary>
        /// Receives factories rather than presenters and calls Create on each exactly once here.
        /// </summary>
        public ModeloApresentacaoTelaSelecaoConfiguracaoGps(NavigationController navigationController,
            InformacaoHeader informacaoHeader,
            Factory<PresenterBase<ModeloApresentacaoConfiguracoesGps, IdentidadeTipoControlador[], Void>>
                fabricaApresentacaoConfiguracoesGps,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGpsOld, Void, Void>>
                fabricaApresentacaoConfiguracaoDeslocamentoAntenaGps)
        {
            InformacaoHeader = informacaoHeader;
            this.navigationController = navigationController;

            ComandoVoltar = new SynchronizedCommand(Voltar);
            // BtnConfigGps pushes the GPS options screen and BtnConfigAntena the antenna offset
            // screen.
            BtnConfigGps = new SynchronizedCommand(FuncaoBtnConfigGps);
            BtnConfigAntena = new SynchronizedCommand(FuncaoBtnConfigAntena);
            apresentacaoConfiguracoesGps = fabricaApresentacaoConfiguracoesGps.Create();
            apresentacaoConfiguracaoDeslocamentoAntenaGps = fabricaApresentacaoConfiguracaoDeslocamentoAntenaGps.Create();
            identidadeAplicativo = new IdentidadeAplicativo();
            identidadeTipoControlador = new IdentidadeTipoControlador();
        }

        public InformacaoHeader InformacaoHeader { get; }

        /// <summary>
        /// Storage is the compiler-provided backing field; the setter raises a change notification
        /// only when Equals reports a different value, so reassigning the same command object is
        /// silent.
        /// </summary>
        public ICommand ComandoVoltar
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand BtnConfigGps
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand BtnConfigAntena
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Item2 feeds the GPS options screen; nothing reads Item1.
        /// </summary>
        protected override Task OnRunStarting(Tuple<IdentidadeAplicativo, IdentidadeTipoControlador> input)
        {
            // The tuple is not checked, so a null input throws NullReferenceException when Item1
            // is read.
            identidadeAplicativo = input.Item1;
            identidadeTipoControlador = input.Item2;
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private async void Voltar()
        {
            await navigationController.PopAsync(this).WithSync();
        }

        /// <summary>
        /// Sends only the controller type, as a one-element array; the application identity is not
        /// passed to the GPS options screen.
        /// </summary>
        private void FuncaoBtnConfigGps()
        {
            // The push is started but not awaited, so this handler returns as soon as PushAsync
            // hands back its task.
            navigationController
                .PushAsync(apresentacaoConfiguracoesGps, new[] { identidadeTipoControlador })
                .WithSync();
        }

        /// <summary>
        /// Sends no input to the antenna offset screen.
        /// </summary>
        private void FuncaoBtnConfigAntena()
        {
            navigationController
                .PushAsync(apresentacaoConfiguracaoDeslocamentoAntenaGps)
                .WithSync();
        }
    }
}
