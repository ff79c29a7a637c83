// Stand-in for the program's controller messages: the events the controller publishes about itself.
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.Controladores;

/// <summary>
/// The controller's snapshot changed (position, status, configuration...). <see cref="Secoes"/>
/// carries the sections when their state changed, and is null otherwise.
/// </summary>
public sealed class ControladorAlterado
{
    public ControladorAlterado(Controlador controlador, IReadOnlyList<EstadoSecao>? secoes = null)
    {
        Controlador = controlador;
        Secoes = secoes;
    }

    public Controlador Controlador { get; }
    public IReadOnlyList<EstadoSecao>? Secoes { get; }
}

/// <summary>The controller's current command changed; <see cref="Comando"/> is the mode's command.</summary>
public sealed class ComandoControladorAlterado
{
    public ComandoControladorAlterado(IdentidadeControlador identidade, object comando)
    {
        Identidade = identidade;
        Comando = comando;
    }

    public IdentidadeControlador Identidade { get; }
    public object Comando { get; }
}

/// <summary>A work session changed; it carries the session as it is now.</summary>
public sealed class SessaoDeTrabalhoAlterada
{
    public SessaoDeTrabalhoAlterada(SessaoDeTrabalho sessaoDeTrabalho)
    {
        SessaoDeTrabalho = sessaoDeTrabalho;
    }

    public SessaoDeTrabalho SessaoDeTrabalho { get; }
}

/// <summary>A controller started: its session and the device now working for the application.</summary>
public sealed class ControladorIniciado
{
    public ControladorIniciado(IdentidadeControlador identidade, SessaoDeTrabalho sessaoDeTrabalho,
        DispositivoTrabalhandoPorAplicacao dispositivoTrabalhandoPorAplicacao)
    {
        Identidade = identidade;
        SessaoDeTrabalho = sessaoDeTrabalho;
        DispositivoTrabalhandoPorAplicacao = dispositivoTrabalhandoPorAplicacao;
    }

    public IdentidadeControlador Identidade { get; }
    public SessaoDeTrabalho SessaoDeTrabalho { get; }
    public DispositivoTrabalhandoPorAplicacao DispositivoTrabalhandoPorAplicacao { get; }
}

/// <summary>A controller stopped.</summary>
public sealed class ControladorFinalizado
{
    public ControladorFinalizado(IdentidadeControlador identidade)
    {
        Identidade = identidade;
    }

    public IdentidadeControlador Identidade { get; }
}
