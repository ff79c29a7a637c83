// Stand-in for the program's vehicle-controller messages: the command a vehicle mode holds.
namespace Solribex.Maquina.Controladores.Mensagens.Veiculo;

/// <summary>
/// The current command of a vehicle controller mode. Two commands are equal when they are of the
/// same mode and hold the same values.
/// </summary>
public abstract class ComandoVeiculo
{
    public override bool Equals(object? obj) => obj is not null && obj.GetType() == GetType();

    public override int GetHashCode() => GetType().GetHashCode();
}
