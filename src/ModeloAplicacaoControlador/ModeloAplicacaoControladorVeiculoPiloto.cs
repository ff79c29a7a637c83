/*
 * Vehicle controller variant that reports controller type 2 and carries a ComandoVeiculoPiloto
 * command. ComandoAtual can be replaced only from inside the class. ComandoEditavel is publicly
 * settable and begins as a clone of ComandoAtual made in the constructor. Both setters skip
 * notifications when the new value equals the old. Lifecycle, command and status hooks finish
 * immediately without acting, while contour, line, straight-line, pause and cancel actions use
 * base generic helpers with AvisosVeiculoPiloto.
 */
using Solribex.Maquina.Controladores.Mensagens.Veiculo;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoPiloto;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.ModeloAplicacaoControlador;
public class ModeloAplicacaoControladorVeiculoPiloto : ModeloAplicacaoControladorVeiculo
{
    /// <summary>
    /// The order matters: ComandoAtual is assigned first, so the Clone call on the next line has an
    /// object to work on.
    /// </summary>
    public ModeloAplicacaoControladorVeiculoPiloto(Bus bus, MessageDialog messageDialog, System.Threading.SynchronizationContext synchronizationContext) : base(bus, messageDialog, synchronizationContext)
    {
        ComandoAtual = new ComandoVeiculoPiloto();
        ComandoEditavel = ComandoAtual.Clone();
    }

    /// <summary>
    /// Built from the base IdentidadeTipoAplicacao plus 2, where the Nenhum variant uses 0. Each
    /// read returns a new instance.
    /// </summary>
    public override Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentidadeTipoControlador IdentidadeTipoControlador
    {
        get
        {
            return new Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados.IdentidadeTipoControlador(IdentidadeTipoAplicacao, 2);
        }        
    }

    /// <summary>
    /// Base-typed view of ComandoAtual. Callers holding only ModeloAplicacaoControladorVeiculo read
    /// the command here.
    /// </summary>
    public override ComandoVeiculo ComandoVeiculo
    {
        get { return ComandoAtual; }
    }

    public ComandoVeiculoPiloto ComandoAtual
    {
        get => field;
        // Private, so only this class swaps the current command. Both ComandoVeiculo and
        // ComandoAtual are notified, because both getters return this value.
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(ComandoVeiculo));
            OnPropertyChanged(nameof(ComandoAtual));
        }
    }
    public ComandoVeiculoPiloto ComandoEditavel
    {
        get => field;
        // Same equality guard as ComandoAtual. Only ComandoEditavel is notified, because no other
        // getter here reads it.
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(ComandoEditavel));
        }
    }
    #region Comandos

    /// <summary>
    /// These hooks, through AlterarParametros, return a completed task and change nothing.
    /// </summary>
    protected override System.Threading.Tasks.Task Inicializar()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task Finalizar()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task AlterarCorteSecao()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task AlterarComando()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task AlterarStatus()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task AlterarStatusSecao(object arg)
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    protected override System.Threading.Tasks.Task AlterarParametros()
    {
        return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Contour, line, straight-line, pause and cancel all delegate to the base generic version,
    /// typed with AvisosVeiculoPiloto.
    /// </summary>
    protected override System.Threading.Tasks.Task AlterarContorno()
    {
        return AlterarContorno<AvisosVeiculoPiloto>();
    }

    protected override System.Threading.Tasks.Task AlterarLinha()
    {
        return AlterarLinha<AvisosVeiculoPiloto>();
    }

    protected override System.Threading.Tasks.Task AlterarReta()
    {
        return AlterarReta<AvisosVeiculoPiloto>();
    }

    protected override System.Threading.Tasks.Task PausarLinha()
    {
        return PausarLinha<AvisosVeiculoPiloto>();
    }

    protected override System.Threading.Tasks.Task CancelarLinha()
    {
        return CancelarLinha<AvisosVeiculoPiloto>();
    }

    /// <summary>
    /// The finalized and changed callbacks have empty bodies for this variant.
    /// </summary>
    protected override void ControladorFinalizado()
    {
        
    }

    protected override void ControladorAlterado()
    {
        
    }
    #endregion

    /// <summary>
    /// Every command change, whatever TComando is, is ignored.
    /// </summary>
    protected override void ComandoControladorAlterado<TComando>(TComando comando)
    {
        
    }
}
