// Stand-in for the program's data types: the snapshot of a running controller.
using Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores
{
    /// <summary>A snapshot of the running controller: who it is, its live state, its configuration and its sections.</summary>
    public sealed class Controlador
    {
        public Controlador(IdentidadeControlador identidade, StatusControlador statusControlador,
            ConfiguracaoControlador configuracaoControlador, IReadOnlyList<Secao> secoes)
        {
            Identidade = identidade;
            StatusControlador = statusControlador;
            ConfiguracaoControlador = configuracaoControlador;
            Secoes = secoes;
        }

        public IdentidadeControlador Identidade { get; }

        public StatusControlador StatusControlador { get; }

        public ConfiguracaoControlador ConfiguracaoControlador { get; }

        public IReadOnlyList<Secao> Secoes { get; }

        /// <summary>A new snapshot with the same (immutable) parts and its own section list.</summary>
        public Controlador Clone() => new Controlador(Identidade, StatusControlador, ConfiguracaoControlador, [.. Secoes]);

        public override string ToString() => $"Status={StatusControlador.Status} CorteSecao={StatusControlador.CorteSecao} Posicao={StatusControlador.Posicao}";
    }

    /// <summary>The controller's live state; the vehicle controller builds a new one at every change.</summary>
    public sealed class StatusControlador
    {
        public StatusControlador(bool status, bool? corteSecao, Position2D posicao, KilometrePerHour velocidade,
            IReadOnlyList<ValorNomeado> colecaoValorSensor)
        {
            Status = status;
            CorteSecao = corteSecao;
            Posicao = posicao;
            Velocidade = velocidade;
            ColecaoValorSensor = colecaoValorSensor;
        }

        /// <summary>True while the controller is working (applying).</summary>
        public bool Status { get; }

        /// <summary>Automatic section cut on or off; null when the mode has none.</summary>
        public bool? CorteSecao { get; }

        public Position2D Posicao { get; }

        public KilometrePerHour Velocidade { get; }

        public IReadOnlyList<ValorNomeado> ColecaoValorSensor { get; }

        /// <summary>The sensor values read as the application's sensor set.</summary>
        public T ObterSensor<T>() where T : ValoresNomeados<T>, new() => ValoresNomeados<T>.Criar(ColecaoValorSensor);
    }

    /// <summary>What the controller was started with.</summary>
    public sealed class ConfiguracaoControlador
    {
        public ConfiguracaoControlador(SessaoDeTrabalho sessaoDeTrabalho, bool configurado, Licenca licenca,
            IReadOnlyList<ValorNomeado> colecaoMetaSensor, IReadOnlyList<ValorNomeado> colecaoMetaAlarme,
            IReadOnlyList<ValorNomeado> colecaoMetaIndicador, IReadOnlyList<ValorNomeado> colecaoParametros,
            IdentidadeMicrocontrolador identidadeMicrocontrolador)
        {
            SessaoDeTrabalho = sessaoDeTrabalho;
            Configurado = configurado;
            Licenca = licenca;
            ColecaoMetaSensor = colecaoMetaSensor;
            ColecaoMetaAlarme = colecaoMetaAlarme;
            ColecaoMetaIndicador = colecaoMetaIndicador;
            ColecaoParametros = colecaoParametros;
            IdentidadeMicrocontrolador = identidadeMicrocontrolador;
        }

        public SessaoDeTrabalho SessaoDeTrabalho { get; }

        public bool Configurado { get; }

        public Licenca Licenca { get; }

        public IReadOnlyList<ValorNomeado> ColecaoMetaSensor { get; }

        public IReadOnlyList<ValorNomeado> ColecaoMetaAlarme { get; }

        public IReadOnlyList<ValorNomeado> ColecaoMetaIndicador { get; }

        public IReadOnlyList<ValorNomeado> ColecaoParametros { get; }

        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; }

        /// <summary>The parameter list read as the application's parameter set.</summary>
        public T ObterParametro<T>() where T : ValoresNomeados<T>, new() => ValoresNomeados<T>.Criar(ColecaoParametros);
    }

    /// <summary>The licence the controller runs under.</summary>
    public sealed record Licenca(string Chave);

    /// <summary>The controller board.</summary>
    public sealed record IdentidadeMicrocontrolador(string Valor);
}
