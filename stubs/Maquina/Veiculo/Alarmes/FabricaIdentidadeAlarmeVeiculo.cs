// Stand-in for the program's vehicle controller data: the vehicle's alarm kinds.
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;

/// <summary>The vehicle's alarms, valued 0 to 9 in this order.</summary>
public static class FabricaIdentidadeAlarmeVeiculo
{
    public static readonly IdentidadeAlarme Nenhum = new(0);
    public static readonly IdentidadeAlarme VelocidadeMaxima = new(1);
    public static readonly IdentidadeAlarme VelocidadeAngularMaxima = new(2);
    public static readonly IdentidadeAlarme DesvioTrajetoria = new(3);
    public static readonly IdentidadeAlarme SaiuDaBordadura = new(4);
    public static readonly IdentidadeAlarme TipoDeSinalGPS = new(5);
    public static readonly IdentidadeAlarme PerdaDeSinalGPS = new(6);
    public static readonly IdentidadeAlarme QuantidadeBaixasDeSatelite = new(7);
    public static readonly IdentidadeAlarme Bandeira = new(8);
    public static readonly IdentidadeAlarme GanhaSinhalGPS = new(9);
}
