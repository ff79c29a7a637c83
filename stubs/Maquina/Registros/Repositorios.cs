// Stand-in for the program's repositories: each method sends one request to the record store on the bus.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos
{
    public static class RepositorioDispositivoAplicativoVeiculo
    {
        /// <summary>The device's application record, created with default settings when missing.</summary>
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoVeiculo>, AvisosDispositivoAplicativo>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo, CancellationToken cancellationToken = default)
            => bus.Send(new ObterOuInicializarDispositivoAplicativoVeiculo(proprietario, dispositivo), cancellationToken);

        public static Task<AvisosDispositivoAplicativo> Alterar(
            Bus bus, IdentidadeDispositivo proprietario, DispositivoAplicativo<ParametrosAplicativoVeiculo> dispositivoAplicativo, CancellationToken cancellationToken = default)
            => bus.Send(new AlterarDispositivoAplicativoVeiculo(proprietario, dispositivoAplicativo), cancellationToken);
    }

    public sealed class ObterOuInicializarDispositivoAplicativoVeiculo(IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo)
        : IRequest<Result<DispositivoAplicativo<ParametrosAplicativoVeiculo>, AvisosDispositivoAplicativo>>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;
    }

    public sealed class AlterarDispositivoAplicativoVeiculo(IdentidadeDispositivo proprietario, DispositivoAplicativo<ParametrosAplicativoVeiculo> dispositivoAplicativo)
        : IRequest<AvisosDispositivoAplicativo>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public DispositivoAplicativo<ParametrosAplicativoVeiculo> DispositivoAplicativo { get; } = dispositivoAplicativo;
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando
{
    public static class RepositorioDispositivoControlandoVeiculo
    {
        /// <summary>The controlling-device record of that mode; a warning when there is none.</summary>
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorVeiculo tipo,
            CancellationToken cancellationToken = default)
            => bus.Send(new ObterDispositivoControlandoVeiculo(proprietario, dispositivo, tipo), cancellationToken);

        /// <summary>
        /// The controlling-device record of that mode, created when missing. A non-empty width list sets its
        /// sections, one per width.
        /// </summary>
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorVeiculo tipo,
            Metre[] larguraSecoes, CancellationToken cancellationToken = default)
            => bus.Send(new ObterOuInicializarDispositivoControlandoVeiculo(proprietario, dispositivo, tipo, larguraSecoes), cancellationToken);

        public static Task<AvisosDispositivoControlando> Alterar(
            Bus bus, IdentidadeDispositivo proprietario, DispositivoControlando<ParametroTipoAplicacaoVeiculo> dispositivoControlando,
            CancellationToken cancellationToken = default)
            => bus.Send(new AlterarDispositivoControlandoVeiculo(proprietario, dispositivoControlando), cancellationToken);
    }

    public sealed class ObterDispositivoControlandoVeiculo(IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorVeiculo tipo)
        : IRequest<Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando>>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;

        public IdentidadeTipoControladorVeiculo Tipo { get; } = tipo;
    }

    public sealed class ObterOuInicializarDispositivoControlandoVeiculo(IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo,
        IdentidadeTipoControladorVeiculo tipo, Metre[] larguraSecoes)
        : IRequest<Result<DispositivoControlando<ParametroTipoAplicacaoVeiculo>, AvisosDispositivoControlando>>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;

        public IdentidadeTipoControladorVeiculo Tipo { get; } = tipo;

        public Metre[] LarguraSecoes { get; } = larguraSecoes;
    }

    public sealed class AlterarDispositivoControlandoVeiculo(IdentidadeDispositivo proprietario, DispositivoControlando<ParametroTipoAplicacaoVeiculo> dispositivoControlando)
        : IRequest<AvisosDispositivoControlando>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public DispositivoControlando<ParametroTipoAplicacaoVeiculo> DispositivoControlando { get; } = dispositivoControlando;
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosAplicando
{
    public static class RepositorioDispositivoAplicandoVeiculo
    {
        /// <summary>The applying-device record for the vehicle; a warning when there is none.</summary>
        public static Task<Result<DispositivoAplicando<MetasSensorVeiculo, MetasAlarmeVeiculo, MetasIndicadorVeiculo, ParametroTipoAplicacaoVeiculo>, AvisosDispositivoAplicando>> Obter(
            Bus bus, IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo, CancellationToken cancellationToken = default)
            => bus.Send(new ObterDispositivoAplicandoVeiculo(proprietario, dispositivo), cancellationToken);

        public static Task<AvisosDispositivoAplicando> Alterar(
            Bus bus, IdentidadeDispositivo proprietario,
            DispositivoAplicando<MetasSensorVeiculo, MetasAlarmeVeiculo, MetasIndicadorVeiculo, ParametroTipoAplicacaoVeiculo> dispositivoAplicando,
            CancellationToken cancellationToken = default)
            => bus.Send(new AlterarDispositivoAplicandoVeiculo(proprietario, dispositivoAplicando), cancellationToken);
    }

    public sealed class ObterDispositivoAplicandoVeiculo(IdentidadeDispositivo proprietario, IdentidadeDispositivo dispositivo)
        : IRequest<Result<DispositivoAplicando<MetasSensorVeiculo, MetasAlarmeVeiculo, MetasIndicadorVeiculo, ParametroTipoAplicacaoVeiculo>, AvisosDispositivoAplicando>>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public IdentidadeDispositivo Dispositivo { get; } = dispositivo;
    }

    public sealed class AlterarDispositivoAplicandoVeiculo(IdentidadeDispositivo proprietario,
        DispositivoAplicando<MetasSensorVeiculo, MetasAlarmeVeiculo, MetasIndicadorVeiculo, ParametroTipoAplicacaoVeiculo> dispositivoAplicando)
        : IRequest<AvisosDispositivoAplicando>
    {
        public IdentidadeDispositivo Proprietario { get; } = proprietario;

        public DispositivoAplicando<MetasSensorVeiculo, MetasAlarmeVeiculo, MetasIndicadorVeiculo, ParametroTipoAplicacaoVeiculo> DispositivoAplicando { get; } = dispositivoAplicando;
    }
}
