/*
 * Holds a vehicle configuration menu screen with four buttons (vehicle, sections, light bar and
 * implement offset) plus a back command. The constructor builds one presenter per destination from
 * the injected factories, and every press reuses it. OnRunStarting stores the controller-type
 * array. When this screen is reached from the installation screen, that is the very array the
 * installation screen received. Only the sections button reads the array, forwarding it unchanged,
 * while the other three buttons push their presenters with no input.
 */
using System;
using System.Windows.Input;
using Solribex.Framework;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo
{
    public class ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo :
            PresentationModelBase<IdentidadeTipoControlador[], Void>
    {
        /// <summary>
        /// Shared by all five commands: Voltar pops through it and the four button handlers push
        /// through it.
        /// </summary>
        private readonly NavigationController navigationController;

        /// <summary>
        /// The vehicle, light bar and offset presenters take Void input, so their pushes pass no
        /// argument; the section presenter takes the full array.
        /// </summary>
        private readonly PresenterBase<ModeloApresentacaoConfiguracaoVeiculoVeiculo, Void, Void>
            apresentacaoConfiguracaoVeiculoVeiculo;

        /// <summary>
        /// Created once in the constructor; each sections press pushes this same instance again
        /// with whatever array is stored at that moment.
        /// </summary>
        private readonly PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void>
            apresentacaoConfiguracaoSecao;

        private readonly PresenterBase<ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo, Void, Void>
            apresentacaoConfiguracaoBarraDeLuzVeiculo;

        /// <summary>
        /// Built from the fourth factory parameter and pushed only by
        /// FuncaoBtnConfigDeslocamentoImplementoY.
        /// </summary>
        private readonly PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld,
            Void, Void> apresentacaoConfiguracaoDeslocamentoImplementoY;

        /// <summary>
        /// Array.Empty until OnRunStarting runs, so a press before that forwards an empty array to
        /// the section screen.
        /// </summary>
        private IdentidadeTipoControlador[] identidadesTiposControlador;

        /// <summary>
        /// The factories are invoked only in the constructor body, once each, so building this
        /// model also builds all four destination presenters up front.
        /// </summary>
        public ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo(NavigationController navigationController,
            InformacaoHeader informacaoHeader,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoVeiculoVeiculo, Void, Void>>
                fabricaApresentacaoConfiguracaoVeiculoVeiculo,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void>>
                fabricaApresentacaoConfiguracaoSecao,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoBarraDeLuzVeiculo, Void, Void>>
                fabricaApresentacaoConfiguracaoBarraDeLuzVeiculo,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoImplementoGpsOld,
        Void, Void>> fabricaApresentacaoConfiguracaoDeslocamentoImplementoY)
        {
            // Stored as given and exposed read-only for the view.
            InformacaoHeader = informacaoHeader;
            this.navigationController = navigationController;

            // Each command wraps a private handler; the four button handlers differ only in which
            // presenter they push and whether they pass the stored array.
            ComandoVoltar = new SynchronizedCommand(Voltar);
            BtnConfigVeiculo = new SynchronizedCommand(FuncaoBtnConfigVeiculo);
            BtnConfigSecoes = new SynchronizedCommand(FuncaoBtnConfigSecoes);
            BtnConfigBarraDeLuz = new SynchronizedCommand(FuncaoBtnConfigBarraDeLuz);
            BtnConfigDeslocamentoImplementoY = new SynchronizedCommand(FuncaoBtnConfigDeslocamentoImplementoY);
            apresentacaoConfiguracaoVeiculoVeiculo = fabricaApresentacaoConfiguracaoVeiculoVeiculo.Create();
            apresentacaoConfiguracaoSecao = fabricaApresentacaoConfiguracaoSecao.Create();
            apresentacaoConfiguracaoBarraDeLuzVeiculo = fabricaApresentacaoConfiguracaoBarraDeLuzVeiculo.Create();
            apresentacaoConfiguracaoDeslocamentoImplementoY = fabricaApresentacaoConfiguracaoDeslocamentoImplementoY.Create();
            identidadesTiposControlador = Array.Empty<IdentidadeTipoControlador>();
        }

        public InformacaoHeader InformacaoHeader { get; }

        /// <summary>
        /// The setter skips assignment and notification when Equals finds the value unchanged; the
        /// four button properties below repeat this pattern.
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

        public ICommand BtnConfigVeiculo
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand BtnConfigSecoes
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand BtnConfigBarraDeLuz
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand BtnConfigDeslocamentoImplementoY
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
        /// Stores the reference it is given without copying, so the section screen gets the same
        /// array the caller passed in.
        /// </summary>
        protected override Task OnRunStarting(IdentidadeTipoControlador[] input)
        {
            // A null input is stored as is, and a later sections press then forwards null.
            identidadesTiposControlador = input;
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Awaits the pop of this model's screen; the four button handlers, by contrast, start
        /// their push without awaiting it.
        /// </summary>
        private async void Voltar()
        {
            await navigationController.PopAsync(this).WithSync();
        }

        private void FuncaoBtnConfigVeiculo()
        {
            navigationController
                .PushAsync(apresentacaoConfiguracaoVeiculoVeiculo)
                .WithSync();
        }

        /// <summary>
        /// Reads the field at press time, so it forwards the array from the most recent
        /// OnRunStarting.
        /// </summary>
        private void FuncaoBtnConfigSecoes()
        {
            navigationController
                .PushAsync(apresentacaoConfiguracaoSecao, identidadesTiposControlador)
                .WithSync();
        }

        private void FuncaoBtnConfigBarraDeLuz()
        {
            // Like the vehicle button, this pushes the same light bar presenter instance on every
            // press.
            navigationController
                .PushAsync(apresentacaoConfiguracaoBarraDeLuzVeiculo)
                .WithSync();
        }

        /// <summary>
        /// Sends no input to the offset screen.
        /// </summary>
        private void FuncaoBtnConfigDeslocamentoImplementoY()
        {
            navigationController
                .PushAsync(apresentacaoConfiguracaoDeslocamentoImplementoY)
                .WithSync();
        }
    }
}
