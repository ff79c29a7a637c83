// Stand-in for the program's host service that follows the devices working for an application and the selected work session.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;

namespace Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;

/// <summary>
/// Follows the controllers' start and stop events: a started controller adds its working device
/// and selects its work session; a stop removes the device and, for the controller that owns the
/// selected session, clears the selection. Session-change events refresh the selected session.
/// </summary>
public class MonitorDispositivos : IDisposable
{
    private readonly DisposableContainer inscricoes = new();

    public MonitorDispositivos(Bus bus)
    {
        inscricoes.Add(bus.RegisterEventHandler<ControladorIniciado>(AoIniciarControlador));
        inscricoes.Add(bus.RegisterEventHandler<ControladorFinalizado>(AoFinalizarControlador));
        inscricoes.Add(bus.RegisterEventHandler<SessaoDeTrabalhoAlterada>(AoAlterarSessaoDeTrabalho));
    }

    public MonitorDispositivosTrabalhandoPorAplicacao MonitorDispositivosTrabalhandoPorAplicacao { get; } = new();

    public MonitorDispositivosTrabalhando MonitorDispositivosTrabalhando { get; } = new();

    public void Dispose() => inscricoes.Dispose();

    private Task AoIniciarControlador(ControladorIniciado evento, CancellationToken cancellationToken)
    {
        MonitorDispositivosTrabalhandoPorAplicacao.Adicionar(evento.Identidade, evento.DispositivoTrabalhandoPorAplicacao);
        MonitorDispositivosTrabalhando.Selecionar(evento.Identidade, evento.SessaoDeTrabalho);
        return Task.CompletedTask;
    }

    private Task AoFinalizarControlador(ControladorFinalizado evento, CancellationToken cancellationToken)
    {
        MonitorDispositivosTrabalhandoPorAplicacao.Remover(evento.Identidade);
        MonitorDispositivosTrabalhando.Liberar(evento.Identidade);
        return Task.CompletedTask;
    }

    private Task AoAlterarSessaoDeTrabalho(SessaoDeTrabalhoAlterada evento, CancellationToken cancellationToken)
    {
        MonitorDispositivosTrabalhando.Atualizar(evento.SessaoDeTrabalho);
        return Task.CompletedTask;
    }
}

/// <summary>The devices working for an application now, one per running controller.</summary>
public class MonitorDispositivosTrabalhandoPorAplicacao
{
    private readonly object trava = new();
    private readonly Dictionary<IdentidadeControlador, DispositivoTrabalhandoPorAplicacao> porControlador = new();

    public ObservableCollection<DispositivoTrabalhandoPorAplicacao> DispositivosTrabalhandoPorAplicacao { get; } = new();

    internal void Adicionar(IdentidadeControlador identidade, DispositivoTrabalhandoPorAplicacao dispositivo)
    {
        lock (trava)
        {
            if (porControlador.Remove(identidade, out var anterior))
                DispositivosTrabalhandoPorAplicacao.Remove(anterior);
            porControlador[identidade] = dispositivo;
            DispositivosTrabalhandoPorAplicacao.Add(dispositivo);
        }
    }

    internal void Remover(IdentidadeControlador identidade)
    {
        lock (trava)
        {
            if (porControlador.Remove(identidade, out var dispositivo))
                DispositivosTrabalhandoPorAplicacao.Remove(dispositivo);
        }
    }
}

/// <summary>The work session selected by the running controller; null when none runs.</summary>
public class MonitorDispositivosTrabalhando : INotifyPropertyChanged
{
    private readonly object trava = new();
    private IdentidadeControlador? dono;
    private SessaoDeTrabalho? selecionado;

    public event PropertyChangedEventHandler? PropertyChanged;

    public SessaoDeTrabalho? Selecionado
    {
        get => selecionado;
        private set
        {
            selecionado = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selecionado)));
        }
    }

    internal void Selecionar(IdentidadeControlador identidade, SessaoDeTrabalho sessaoDeTrabalho)
    {
        lock (trava)
        {
            dono = identidade;
            Selecionado = sessaoDeTrabalho;
        }
    }

    internal void Liberar(IdentidadeControlador identidade)
    {
        lock (trava)
        {
            if (!Equals(dono, identidade))
                return;
            dono = null;
            Selecionado = null;
        }
    }

    internal void Atualizar(SessaoDeTrabalho sessaoDeTrabalho)
    {
        lock (trava)
        {
            if (selecionado != null && Equals(selecionado.Id, sessaoDeTrabalho.Id))
                Selecionado = sessaoDeTrabalho;
        }
    }
}
