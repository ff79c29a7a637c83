// Stand-in for the program's vehicle-controller messages: the command and warnings of the Nenhum mode.
namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoNenhum;

public class ComandoVeiculoNenhum : ComandoVeiculo
{
    /// <summary>An editable copy; changing it leaves this command as it is.</summary>
    public ComandoVeiculoNenhum Clone() => (ComandoVeiculoNenhum)MemberwiseClone();
}

public enum AvisosVeiculoNenhum
{
    Todos_Ok = 0
}
