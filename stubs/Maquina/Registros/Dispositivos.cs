// Stand-in for the program's data types: the device records the record store keeps, and the change events it publishes.
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Mapa.Mapeamento;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo
{
    /// <summary>A device's application settings record.</summary>
    public sealed class DispositivoAplicativo<TParametros>
    {
        public DispositivoAplicativo(IdentidadeDispositivo dispositivo, TParametros parametros)
        {
            Dispositivo = dispositivo;
            Parametros = parametros;
        }

        public IdentidadeDispositivo Dispositivo { get; }

        public TParametros Parametros { get; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando
{
    /// <summary>The record of a device controlling in one controller mode: its sections, position sensor, implement offset and parameters.</summary>
    public sealed class DispositivoControlando<TParametros>
    {
        public DispositivoControlando(IdentidadeDispositivo dispositivo, IdentidadeTipoControlador identidadeTipoControlador,
            IReadOnlyList<Secao> secoes, ComponenteTeoricoSensorPosicao componenteTeoricoSensorPosicao,
            PositionUtm2D deslocamento, TParametros parametros)
        {
            Dispositivo = dispositivo;
            IdentidadeTipoControlador = identidadeTipoControlador;
            Secoes = secoes;
            ComponenteTeoricoSensorPosicao = componenteTeoricoSensorPosicao;
            Deslocamento = deslocamento;
            Parametros = parametros;
        }

        public IdentidadeDispositivo Dispositivo { get; }

        public IdentidadeTipoControlador IdentidadeTipoControlador { get; }

        public IReadOnlyList<Secao> Secoes { get; }

        public ComponenteTeoricoSensorPosicao ComponenteTeoricoSensorPosicao { get; }

        /// <summary>Implement offset from the antenna, X east and Y north.</summary>
        public PositionUtm2D Deslocamento { get; set; }

        public TParametros Parametros { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando
{
    /// <summary>The record of a device applying for an application type: its metas and parameters.</summary>
    public sealed class DispositivoAplicando<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametros>
    {
        public DispositivoAplicando(IdentidadeDispositivo dispositivo, TMetasSensor metasSensor, TMetasAlarme metasAlarme,
            TMetasIndicador metasIndicador, TParametros parametros)
        {
            Dispositivo = dispositivo;
            MetasSensor = metasSensor;
            MetasAlarme = metasAlarme;
            MetasIndicador = metasIndicador;
            Parametros = parametros;
        }

        public IdentidadeDispositivo Dispositivo { get; }

        public TMetasSensor MetasSensor { get; set; }

        public TMetasAlarme MetasAlarme { get; set; }

        public TMetasIndicador MetasIndicador { get; set; }

        public TParametros Parametros { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    /// <summary>A controlling-device record as lists, handed to the hooks and events.</summary>
    public sealed record DispositivoControlando(IdentidadeDispositivo Dispositivo, IdentidadeTipoControlador IdentidadeTipoControlador,
        IReadOnlyList<ValorNomeado> ColecaoParametros, IReadOnlyList<Secao> Secoes);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Eventos
{
    /// <summary>Published by the record store after a controlling-device record changed.</summary>
    public sealed record DispositivoControlandoAlterado(DispositivoControlando DispositivoControlando);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Dados
{
    /// <summary>An applying-device record as lists, handed to the hooks and events.</summary>
    public sealed record DispositivoAplicando(IdentidadeDispositivo Dispositivo, IReadOnlyList<ValorNomeado> ColecaoMetaSensor,
        IReadOnlyList<ValorNomeado> ColecaoMetaAlarme, IReadOnlyList<ValorNomeado> ColecaoMetaIndicador,
        IReadOnlyList<ValorNomeado> ColecaoParametros);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando.Eventos
{
    /// <summary>Published by the record store after an applying-device record changed.</summary>
    public sealed record DispositivoAplicandoAlterado(DispositivoAplicando DispositivoAplicando);
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Mapa.Mapeamento
{
    /// <summary>A telemetry or alarm layer of the map, drawn with its legend.</summary>
    public sealed class ColecaoMapeamento
    {
        public LegendWithPaint? Legenda { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao
{
    /// <summary>A device working for an application type, with its map layers.</summary>
    public sealed class DispositivoTrabalhandoPorAplicacao
    {
        public DispositivoTrabalhandoPorAplicacao(IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoAplicacao identidadeTipoAplicacao)
        {
            IdentidadeDispositivo = identidadeDispositivo;
            IdentidadeTipoAplicacao = identidadeTipoAplicacao;
        }

        public IdentidadeDispositivo IdentidadeDispositivo { get; }

        public IdentidadeTipoAplicacao IdentidadeTipoAplicacao { get; }

        public ColecaoMapeamento ColecaoApontamentoAlarme { get; } = new ColecaoMapeamento();

        public ColecaoMapeamento ColecaoTelemetriaPontual { get; } = new ColecaoMapeamento();

        public ColecaoMapeamento ColecaoTelemetriaPontualResumida { get; } = new ColecaoMapeamento();

        public ColecaoMapeamento ColecaoTelemetriaIntermitente { get; } = new ColecaoMapeamento();

        public ColecaoMapeamento ColecaoTelemetriaIntermitenteResumida { get; } = new ColecaoMapeamento();

        public ColecaoMapeamento ColecaoTelemetriaContinua { get; } = new ColecaoMapeamento();

        public ColecaoMapeamento ColecaoTelemetriaContinuaResumida { get; } = new ColecaoMapeamento();
    }
}
