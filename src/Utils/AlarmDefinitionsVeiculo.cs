using System.Collections.Generic;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

/// <summary>
/// Fornece definições estáticas de alarmes para uso no módulo do veículo.
/// </summary>
public static class AlarmDefinitionsVeiculo
{
    /// <summary>
    /// Nível de prioridade alta para alarmes que requerem ação imediata.
    /// </summary>
    public const string AltaPrioridade = "Alta Prioridade";

    /// <summary>
    /// Nível de prioridade média para alarmes que requerem atenção.
    /// </summary>
    public const string MediaPrioridade = "Média Prioridade";

    /// <summary>
    /// Nível de prioridade baixa para alarmes informativos.
    /// </summary>
    public const string BaixaPrioridade = "Baixa Prioridade";

    /// <summary>
    /// Dicionário que mapeia identidades de alarme para suas respectivas descrições e níveis de prioridade.
    /// </summary>
    /// <remarks>
    /// Este dicionário contém todos os alarmes relacionados ao veículo, incluindo:
    /// - Alarmes de segurança (velocidade, desvio de trajetória, saída da área)
    /// - Alarmes de conectividade (sinal GPS perdido/recuperado, tipo de sinal)
    /// - Alarmes de qualidade do sinal (quantidade de satélites, bandeira GPS)
    ///
    /// Cada entrada contém:
    /// - Chave: IdentidadeAlarme (identificador único)
    /// - Valor: Tupla com descrição (string) e prioridade (string)
    /// </remarks>
    public static readonly Dictionary<IdentidadeAlarme, (string Descricao, string Prioridade)> Alarms = new()
    {
        // Alarmes de Segurança
        {FabricaIdentidadeAlarmeVeiculo.Nenhum, ("Nenhum", BaixaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.VelocidadeMaxima, ("Velocidade Maxima", AltaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.VelocidadeAngularMaxima, ("Velocidade Angular Maxima", MediaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.DesvioTrajetoria, ("Desvio de Trajetoria", AltaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.SaiuDaBordadura, ("Saiu da Bordadura", AltaPrioridade)},

        // Alarmes GPS
        {FabricaIdentidadeAlarmeVeiculo.TipoDeSinalGPS, ("Tipo de Sinal GPS", MediaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.PerdaDeSinalGPS, ("Sinal GPS Perdido", AltaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.QuantidadeBaixasDeSatelite, ("Quantidade Baixa de Satélite", AltaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.Bandeira, ("Bandeira", BaixaPrioridade)},
        {FabricaIdentidadeAlarmeVeiculo.GanhaSinhalGPS, ("Sinal GPS Recuperado", BaixaPrioridade)},
    };
}
