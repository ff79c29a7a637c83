// Stand-in for the program's vehicle-controller messages: the guide mode's specific commands.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.ControlandoVeiculoGuia;
using Solribex.Maquina.Controladores.Mensagens.Veiculo.Enum;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Controladores.Mensagens.Veiculo.ComandoVeiculoGuiaEspecifico;

/// <summary>
/// What every guide command carries: the controller it is meant for (the device is given too, and is
/// the controller's own). The vehicle controller answers with <see cref="AvisosVeiculoGuia"/> and then
/// publishes its events.
/// </summary>
public abstract class ComandoVeiculoGuiaBase : IRequest<AvisosVeiculoGuia>
{
    protected ComandoVeiculoGuiaBase(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador)
    {
        Controlador = controlador;
    }

    public IdentidadeControlador Controlador { get; }
}

/// <summary>Sets the AB line; <see cref="GeoPolyLine2D.Zero"/> clears it.</summary>
public class ComandoVeiculoCriarLinhaAb(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, GeoPolyLine2D linha)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public GeoPolyLine2D Linha { get; } = linha;
}

public class ComandoVeiculoCriarBandeira(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, Position2D posicao)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public Position2D Posicao { get; } = posicao;
}

/// <summary>Moves the boundary buffer to the right (true) or to the left (false).</summary>
public class ComandoVeiculoTrocarBordaduraBuffer(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, bool direita)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public bool Direita { get; } = direita;
}

public class ComandoVeiculoMostrarUltimaBandeira(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
}

/// <summary>One step of the guide state machine.</summary>
public class ComandoVeiculoGuiaComandoMaquinaDeEstados(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, ComandoMaquinaDeEstados comando)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public ComandoMaquinaDeEstados Comando { get; } = comando;
}

/// <summary>Starts recording the boundary from the vehicle's positions; a negative offset is to the left.</summary>
public class ComandoVeiculoIniciarBordadura(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, Metre deslocamento)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public Metre Deslocamento { get; } = deslocamento;
}

/// <summary>
/// Sets the boundary. With <paramref name="gravando"/> and <paramref name="pausada"/> both false,
/// the polygon given is adopted as the boundary.
/// </summary>
public class ComandoVeiculoCriarBordadura(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, bool gravando, bool pausada, GeoPolygon2D poligono)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public bool Gravando { get; } = gravando;

    public bool Pausada { get; } = pausada;

    public GeoPolygon2D Poligono { get; } = poligono;
}

/// <summary>Replaces the guide lines with the lines given.</summary>
public class ComandoVeiculoImportarLinhas(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, GeoPolyLine2D[] linhas, bool hasPattern)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public GeoPolyLine2D[] Linhas { get; } = linhas;

    public bool HasPattern { get; } = hasPattern;
}

/// <summary>Shifts the guide lines; with <see cref="DirecaoDeRealinhamento.Atual"/> onto the line given.</summary>
public class ComandoVeiculoRealinhar(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, DirecaoDeRealinhamento direcao, GeoPolyLine2D linha)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public DirecaoDeRealinhamento Direcao { get; } = direcao;

    public GeoPolyLine2D Linha { get; } = linha;
}

/// <summary>Plans a headland turn to the right (true) or to the left (false).</summary>
public class ComandoVeiculoManobra(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, bool direita)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public bool Direita { get; } = direita;
}

public class ComandoVeiculoApagarLinhaGuardada(IdentidadeDispositivo dispositivo, IdentidadeControlador controlador, string nome)
    : ComandoVeiculoGuiaBase(dispositivo, controlador)
{
    public string Nome { get; } = nome;
}
