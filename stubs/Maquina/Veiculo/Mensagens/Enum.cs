// Stand-in for the program's vehicle-controller messages: the guide mode's enums.
namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;

/// <summary>The kind of guide line. Saved line names carry it as text.</summary>
public enum TipoDeLinha
{
    Indefinido = 0,
    RetaAB,
    CurvaAB,
    CurvaLivre
}

/// <summary>One step of the guide controller's state machine.</summary>
public enum ComandoMaquinaDeEstados
{
    Cancelar = 0,
    IniciarReta,
    IniciarCurva,
    MarcarA,
    MarcarB,
    IniciandoCriacaoCurvaLivre,
    MarcarInicioCurvaLivre,
    FinalizarCriacaoCurvaLivre,
    IniciarMenuBordadura,
    PausarBordadura,
    FecharBordadura,
    CancelarBordadura
}

/// <summary>How the guide lines are shifted.</summary>
public enum DirecaoDeRealinhamento
{
    /// <summary>Back onto the original AB line.</summary>
    Zero = 0,
    /// <summary>Onto the line that goes with the command.</summary>
    Atual,
    Direita,
    Esquerda,
    Frente,
    Traz
}
