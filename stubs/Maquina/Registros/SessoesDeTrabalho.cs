// Stand-in for the program's message types: the work session, its sections and the message that changes it.
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados
{
    /// <summary>One boom section: its place and its width.</summary>
    public sealed record Secao(LocalControlador Local, Metre Largura);

    /// <summary>
    /// A work session of a team: the work, the sections and the indicator values measured so far.
    /// The session is shared by reference; the record store changes it in place on
    /// <see cref="AlterarSessaoDeTrabalho"/>, the vehicle controller as it measures.
    /// </summary>
    public sealed class SessaoDeTrabalho
    {
        public SessaoDeTrabalho(Guid id, Guid? equipeId, IdentidadeTrabalho? identidadeTrabalho,
            IReadOnlyList<Secao> secoes, IReadOnlyList<ValorNomeado> colecaoValorIndicador)
        {
            Id = id;
            EquipeId = equipeId;
            IdentidadeTrabalho = identidadeTrabalho;
            Secoes = secoes;
            ColecaoValorIndicador = colecaoValorIndicador;
        }

        public Guid Id { get; }

        public Guid? EquipeId { get; internal set; }

        public IdentidadeTrabalho? IdentidadeTrabalho { get; internal set; }

        public IReadOnlyList<Secao> Secoes { get; internal set; }

        public IReadOnlyList<ValorNomeado> ColecaoValorIndicador { get; internal set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho
{
    /// <summary>
    /// One-way message to the record store: sets the team of session <see cref="Id"/> and each of the
    /// other values that is given (null keeps the stored one). The end time is taken but not kept.
    /// </summary>
    public sealed class AlterarSessaoDeTrabalho
    {
        public AlterarSessaoDeTrabalho(Guid equipeId, Guid id, IdentidadeTrabalho? identidadeTrabalho,
            IReadOnlyList<Secao>? secoes, IReadOnlyList<ValorNomeado>? colecaoValorIndicador, DateTime? fim)
        {
            EquipeId = equipeId;
            Id = id;
            IdentidadeTrabalho = identidadeTrabalho;
            Secoes = secoes;
            ColecaoValorIndicador = colecaoValorIndicador;
        }

        public Guid EquipeId { get; }

        public Guid Id { get; }

        public IdentidadeTrabalho? IdentidadeTrabalho { get; }

        public IReadOnlyList<Secao>? Secoes { get; }

        public IReadOnlyList<ValorNomeado>? ColecaoValorIndicador { get; }
    }
}
