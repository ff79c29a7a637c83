// Stand-in for the program's data types: the vehicle's parameters, metas, indicators and sensors.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposAplicacao
{
    /// <summary>The vehicle's parameters; <see cref="ValoresNomeados{TSelf}.Criar"/> reads the list <see cref="ListarParametros"/> writes.</summary>
    public sealed class ParametroTipoAplicacaoVeiculo : ValoresNomeados<ParametroTipoAplicacaoVeiculo>
    {
        /// <summary>Spacing between guide lines.</summary>
        public Metre? DistanciaEntreLinhas { get; set; }

        /// <summary>Implement offset from the antenna, X east and Y north of the vehicle frame.</summary>
        public Metre? DeslocamentoDeImplementoX { get; set; }

        public Metre? DeslocamentoDeImplementoY { get; set; }

        /// <summary>Lateral antenna offset (negative: left).</summary>
        public Metre? DeslocamentoAntenaX { get; set; }

        public Metre? LarguraDasSecoes { get; set; }

        public int? QuantidadeDeSecoes { get; set; }

        /// <summary>Implement offset along the vehicle: magnitude in metres, then the centre, down and up choices.</summary>
        public (float, bool, bool, bool) DeslocamentoAntena { get; set; }

        public IReadOnlyList<ValorNomeado> ListarParametros() => Listar();
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes
{
    /// <summary>The limits above which the vehicle raises alarms.</summary>
    public sealed class MetasAlarmeVeiculo : ValoresNomeados<MetasAlarmeVeiculo>
    {
        public KilometrePerHour? VelocidadeMaxima { get; set; }

        public Metre? DesvioTrajetoria { get; set; }

        public IReadOnlyList<ValorNomeado> ListarMetas() => Listar();
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Sensores
{
    /// <summary>The sensor limits: below <see cref="VelocidadeMinima"/> the vehicle counts as stopped.</summary>
    public sealed class MetasSensorVeiculo : ValoresNomeados<MetasSensorVeiculo>
    {
        public KilometrePerHour? VelocidadeMinima { get; set; }

        public IReadOnlyList<ValorNomeado> ListarMetas() => Listar();
    }

    /// <summary>The vehicle's sensor values, read from the controller status.</summary>
    public sealed class SensoresVeiculo : ValoresNomeados<SensoresVeiculo>
    {
        /// <summary>Heading, degrees clockwise from true north; null without a fix.</summary>
        public ArcDegree? Heading { get; set; }

        public IReadOnlyList<ValorNomeado> ListarSensores() => Listar();
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Indicadores
{
    /// <summary>The indicator targets of the vehicle.</summary>
    public sealed class MetasIndicadorVeiculo : ValoresNomeados<MetasIndicadorVeiculo>
    {
        public Second? TempoParadoMaximo { get; set; }

        public IReadOnlyList<ValorNomeado> ListarMetas() => Listar();
    }

    /// <summary>The time the vehicle spent travelling, working and stopped in the work session.</summary>
    public sealed class IndicadoresVeiculo : ValoresNomeados<IndicadoresVeiculo>, INotifyPropertyChanged
    {
        private Second? tempoTranslado;
        private Second? tempoTrabalhando;
        private Second? tempoParado;

        public event PropertyChangedEventHandler? PropertyChanged;

        public Second? TempoTranslado
        {
            get => tempoTranslado;
            set => Definir(ref tempoTranslado, value);
        }

        public Second? TempoTrabalhando
        {
            get => tempoTrabalhando;
            set => Definir(ref tempoTrabalhando, value);
        }

        public Second? TempoParado
        {
            get => tempoParado;
            set => Definir(ref tempoParado, value);
        }

        public IReadOnlyList<ValorNomeado> ListarValores() => Listar();

        private void Definir(ref Second? campo, Second? valor, [CallerMemberName] string? nome = null)
        {
            if (campo == valor)
                return;
            campo = valor;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nome));
        }
    }
}
