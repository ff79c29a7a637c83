// Stand-in for the program's vehicle-controller messages: the command and warnings of the Piloto mode.
namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoPiloto;

public class ComandoVeiculoPiloto : ComandoVeiculo
{
    /// <summary>An editable copy; changing it leaves this command as it is.</summary>
    public ComandoVeiculoPiloto Clone() => (ComandoVeiculoPiloto)MemberwiseClone();
}

public enum AvisosVeiculoPiloto
{
    Todos_Ok = 0
}
