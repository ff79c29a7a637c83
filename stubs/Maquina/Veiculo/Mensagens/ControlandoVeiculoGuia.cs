// Stand-in for the program's vehicle-controller messages: the command and warnings of the Guia mode.
namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;

public class ComandoVeiculoGuia : ComandoVeiculo
{
    /// <summary>An editable copy; changing it leaves this command as it is.</summary>
    public ComandoVeiculoGuia Clone() => (ComandoVeiculoGuia)MemberwiseClone();
}

/// <summary>The vehicle controller's reply to the guide mode's requests.</summary>
public enum AvisosVeiculoGuia
{
    Todos_Ok = 0,
    Controlador_Nao_Inicializado,
    Comando_Invalido_No_Estado,
    Linha_Invalida,
    Bordadura_Invalida,
    Linha_Guardada_Nao_Encontrada,
    Sem_Linhas_Guia
}
