/*
 * Display labels for the three alarm priority levels that AlarmData assigns by alarm name.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

public static class PrioridadesAlarmes
{
    public static string AltaPrioridade => "Alta Prioridade";

    public static string MediaPrioridade => "Média Prioridade";

    public static string BaixaPrioridade => "Baixa Prioridade";
}
