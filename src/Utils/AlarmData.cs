/*
 * Builds the display form of one alarm from its identity, a timestamp and a summary flag. The name
 * comes from a fixed table indexed by the identity's numeric value. The date and time are
 * formatted as text. The priority label is then picked from PrioridadesAlarmes according to that
 * name.
 */
namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

using System;
using System.Collections.ObjectModel;

using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;

public readonly struct AlarmData
{
    public AlarmData(IdentidadeAlarme identidadeAlarme, DateTime date, bool alarmeResumido)
    {
        Collection<string> keyValuePairs = new() { "Nenhum",
            "VelocidadeMaxima" ,
            "VelocidadeAngularMaxima" ,
            "DesvioTrajetoria" ,
            "SaiuDaBordadura" ,
            "TipoDeSinalGPS" ,
            "PerdaDeSinalGPS" ,
            "QuantidadeBaixasDeSatelite" ,
            "Bandeira" ,
            "GanhaSinhalGPS" };

        // The table position is the alarm's value, so 6 gives "PerdaDeSinalGPS". A value outside 0
        // to 9 makes the Collection indexer throw.
        Name = keyValuePairs[(int)identidadeAlarme.Valor];
        // Fields have no zero padding, so 14:05:09 becomes "14:5:9".
        Date = $"{date.Day}/{date.Month}/{date.Year}";
        Time = $"{date.Hour}:{date.Minute}:{date.Second}";

        Prioridade = GetPrioridade(Name);

        AlarmeResumido = alarmeResumido;
    }

    public string Name { get; }

    public string Date { get; }

    public string Time { get; }

    public string? Prioridade { get; } = null;

    public bool AlarmeResumido { get; } = false;

    /// <summary>
    /// Groups the alarm names into low, medium and high labels, and any unlisted name falls back to
    /// low.
    /// </summary>
    private string GetPrioridade(string nameOfAlarm)
    {
        switch (nameOfAlarm)
        {
            case "Nenhum":
            case "Bandeira":
            case "GanhaSinhalGPS":
                return PrioridadesAlarmes.BaixaPrioridade;
            case "VelocidadeMaxima":

            case "VelocidadeAngularMaxima":
            case "TipoDeSinalGPS":

                return PrioridadesAlarmes.MediaPrioridade;

            case "DesvioTrajetoria":
            case "SaiuDaBordadura":
            case "PerdaDeSinalGPS":
            case "QuantidadeBaixasDeSatelite":

                return PrioridadesAlarmes.AltaPrioridade;

            default:
                return PrioridadesAlarmes.BaixaPrioridade;
        }
    }
}
