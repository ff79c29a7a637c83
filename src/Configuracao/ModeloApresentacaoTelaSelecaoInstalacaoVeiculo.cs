/*
 * Holds a vehicle installation menu screen that leads to two sub-menus: vehicle configuration and
 * GPS configuration. OnRunStarting stores an application identity and an array of controller
 * types. The vehicle button forwards the whole array unchanged. The GPS button builds a pair from
 * the application identity and only the array's first element, which matches the input the GPS
 * selection screen expects. Both sub-screen presenters are created once in the constructor and
 * reused on every push.
 */
using System;
using System.Windows.Input;
using Solribex.Framework;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.GPS;
using Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao.Veiculo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Configuracao
{
    public class ModeloApresentacaoTelaSelecaoInstalacaoVeiculo :
        PresentationModelBase<Tuple<IdentidadeAplicativo, IdentidadeTipoControlador[]>, Void>

    {
        /// <summary>
        /// Used by Voltar to pop this screen and by both button handlers to push sub-screens.
        /// </summary>
        private readonly NavigationController navigationController;

        private readonly PresenterBase<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo,
                IdentidadeTipoControlador[], Void>
                apresentacaoTelaSelecaoConfiguracaoVeiculo;

        private readonly PresenterBase<ModeloApresentacaoTelaSelecaoConfiguracaoGps,
                Tuple<IdentidadeAplicativo, IdentidadeTipoControlador>, Void>
            apresentacaoTelaSelecaoConfiguracaoGps;

        /// <summary>
        /// Starts as an empty array, so pressing the GPS button before OnRunStarting, or after it
        /// receives an empty array, makes the [0] index in FuncaoBtnConfigGps throw
        /// IndexOutOfRangeException.
        /// </summary>
        private IdentidadeTipoControlador[] identidadesTiposControlador;
        private IdentidadeAplicativo identidadeAplicativo;

        /// <summary>
        /// Each factory's Create is called once here, and the presenters it returns are kept for
        /// the model's lifetime.
        /// </summary>
        public ModeloApresentacaoTelaSelecaoInstalacaoVeiculo(NavigationController navigationController,
            InformacaoHeader informacaoHeader,
                Factory<PresenterBase<ModeloApresentacaoTelaSelecaoConfiguracaoVeiculo,
                    IdentidadeTipoControlador[], Void>>
                    fabricaApresentacaoTelaSelecaoConfiguracaoVeiculo,
                Factory<PresenterBase<ModeloApresentacaoTelaSelecaoConfiguracaoGps,
                    Tuple<IdentidadeAplicativo, IdentidadeTipoControlador>, Void>>
                    fabricaApresentacaoTelaSelecaoConfiguracaoGps)
        {
            InformacaoHeader = informacaoHeader;
            this.navigationController = navigationController;

            ComandoVoltar = new SynchronizedCommand(Voltar);
            BtnConfigVeiculo = new SynchronizedCommand(FuncaoBtnConfigVeiculo);
            BtnConfigGps = new SynchronizedCommand(FuncaoBtnConfigGps);
            apresentacaoTelaSelecaoConfiguracaoVeiculo = fabricaApresentacaoTelaSelecaoConfiguracaoVeiculo.Create();
            apresentacaoTelaSelecaoConfiguracaoGps = fabricaApresentacaoTelaSelecaoConfiguracaoGps.Create();
            identidadeAplicativo = new IdentidadeAplicativo();
            identidadesTiposControlador = Array.Empty<IdentidadeTipoControlador>();
        }

        public InformacaoHeader InformacaoHeader { get; }

        /// <summary>
        /// Raises a change notification only when the new command differs by Equals from the stored
        /// one; the two button properties below repeat this.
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


        /// <summary>
        /// Keeps the caller's array reference without copying it, and that same reference is what
        /// the vehicle button later forwards.
        /// </summary>
        protected override Task OnRunStarting(Tuple<IdentidadeAplicativo, IdentidadeTipoControlador[]> input)
        {
            identidadeAplicativo = input.Item1;
            identidadesTiposControlador = input.Item2;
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
        /// Unlike the button handlers in the GPS selection screen, this one awaits the push before
        /// returning.
        /// </summary>
        private async void FuncaoBtnConfigVeiculo()
        {
            await navigationController
                .PushAsync(apresentacaoTelaSelecaoConfiguracaoVeiculo, identidadesTiposControlador)
                .WithSync();
        }

        private async void FuncaoBtnConfigGps()
        {
            // Example: with stored types {A, B}, the GPS screen receives (application identity, A)
            // and B is not forwarded; a null array throws NullReferenceException here.
            await navigationController
                .PushAsync(apresentacaoTelaSelecaoConfiguracaoGps,
                    new Tuple<IdentidadeAplicativo, IdentidadeTipoControlador>(identidadeAplicativo,
                        identidadesTiposControlador[0]))
                .WithSync();
        }
    }
}
