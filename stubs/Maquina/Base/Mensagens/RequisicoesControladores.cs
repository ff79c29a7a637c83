// Stand-in for the program's controller messages: the requests the application-model base class sends to the controller.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.Controladores;

/// <summary>
/// Warnings of the start request.
/// </summary>
public enum AvisosControlador
{
    Todos_Ok = 0,
    Dispositivo_Desconhecido,
    Tipo_Controlador_Desconhecido,
    Controlador_Ja_Iniciado,
}

/// <summary>
/// One boom section as the controller holds it: place (counted from 1), width in metres, label and
/// on/off.
/// </summary>
public sealed class EstadoSecao
{
    public EstadoSecao(LocalControlador local, float distancia, string nome, bool status)
    {
        Local = local;
        Distancia = distancia;
        Nome = nome;
        Status = status;
    }

    public LocalControlador Local { get; }
    public float Distancia { get; }
    public string Nome { get; }
    public bool Status { get; }
}

/// <summary>
/// Starts the controller of the given mode. <see cref="IdentidadeDispositivo"/> is null before the
/// first start, when the terminal does not know its device yet: the controller then starts on its
/// own device.
/// </summary>
public sealed class IniciarControlador : IRequest<Result<RespostaIniciarControlador, AvisosControlador>>
{
    public IniciarControlador(IdentidadeDispositivo? identidadeDispositivo, IdentidadeTipoControlador identidadeTipoControlador)
    {
        IdentidadeDispositivo = identidadeDispositivo;
        IdentidadeTipoControlador = identidadeTipoControlador;
    }

    public IdentidadeDispositivo? IdentidadeDispositivo { get; }
    public IdentidadeTipoControlador IdentidadeTipoControlador { get; }
}

/// <summary>
/// What the controller answers once it runs: its snapshot, the terminal's device session, the
/// selected work (null when none) and its sections.
/// </summary>
public sealed class RespostaIniciarControlador
{
    public RespostaIniciarControlador(Controlador controlador, SessaoDoDispositivo sessaoDoDispositivo,
        Trabalho? trabalho, IReadOnlyList<EstadoSecao> secoes)
    {
        Controlador = controlador;
        SessaoDoDispositivo = sessaoDoDispositivo;
        Trabalho = trabalho;
        Secoes = secoes;
    }

    public Controlador Controlador { get; }
    public SessaoDoDispositivo SessaoDoDispositivo { get; }
    public Trabalho? Trabalho { get; }
    public IReadOnlyList<EstadoSecao> Secoes { get; }
}

/// <summary>
/// Base of the requests that act on a running controller; the reply is the mode's warnings.
/// </summary>
public abstract class RequisicaoControlador<TAvisos> : IRequest<TAvisos>
    where TAvisos : struct, Enum
{
    protected RequisicaoControlador(IdentidadeControlador identidade)
    {
        Identidade = identidade;
    }

    public IdentidadeControlador Identidade { get; }
}

/// <summary>Stops the controller.</summary>
public sealed class PararControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>Turns the automatic section cut on or off.</summary>
public sealed class AlterarCorteSecaoControlador<TAvisos>(IdentidadeControlador identidade, bool corteSecao)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum
{
    public bool CorteSecao { get; } = corteSecao;
}

/// <summary>Turns the application on or off (<c>StatusControlador.Status</c>).</summary>
public sealed class AlterarStatusControlador<TAvisos>(IdentidadeControlador identidade, bool status)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum
{
    public bool Status { get; } = status;
}

/// <summary>
/// Turns one section on or off. <see cref="Indice"/> counts from 0 in the order of the start
/// reply's sections; the section's place is given too, but the controller goes by the index.
/// </summary>
public sealed class AlterarStatusSecaoControlador<TAvisos> : RequisicaoControlador<TAvisos> where TAvisos : struct, Enum
{
    public AlterarStatusSecaoControlador(IdentidadeControlador identidade, int indice, LocalControlador local, bool status)
        : base(identidade)
    {
        Indice = indice;
        Status = status;
    }

    public int Indice { get; }
    public bool Status { get; }
}

/// <summary>
/// Applies the parameters saved in the controlling-device record to the running controller.
/// </summary>
public sealed class AlterarParametrosControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>Starts recording a contour line.</summary>
public sealed class AlterarContornoControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>Starts recording a curved line.</summary>
public sealed class AlterarLinhaControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>Starts recording a straight line.</summary>
public sealed class AlterarRetaControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>Pauses, or resumes, the line being recorded.</summary>
public sealed class PausarLinhaControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>Cancels the line being recorded.</summary>
public sealed class CancelarLinhaControlador<TAvisos>(IdentidadeControlador identidade)
    : RequisicaoControlador<TAvisos>(identidade) where TAvisos : struct, Enum;

/// <summary>
/// Replaces the mode's command. The reply is the mode's warnings enum, boxed, because the caller
/// names only the command type.
/// </summary>
public sealed class AlterarComandoControlador<TComando> : IRequest<Enum>
{
    public AlterarComandoControlador(IdentidadeControlador identidade, TComando comando)
    {
        Identidade = identidade;
        Comando = comando;
    }

    public IdentidadeControlador Identidade { get; }
    public TComando Comando { get; }
}
