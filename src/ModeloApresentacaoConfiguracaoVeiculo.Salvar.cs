using System.Threading;
using System.Threading.Tasks;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo
{
    public partial class ModeloApresentacaoConfiguracaoVeiculo<TConfig>
    {
        /// <summary>
        /// Saves the editable parameters, then restarts the controller so it starts with them.
        /// </summary>
        private async Task TaskSalvarParametrosConfiguracaoControlador()
        {
            this.ModeloAplicacaoControladorVeiculo.ComandoAlteraParametro.Execute(null);

            await this.ReiniciarControlador(CancellationToken.None);
        }
    }
}
