using System.Globalization;
using System.Resources;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Assets;

/// <summary>
/// Reads the vehicle error strings from LanguageResourcesVeiculo.resx in the language of Culture
/// (the current UI culture while Culture is null).
/// </summary>
public static class LanguageResourcesVeiculo
{
    private static readonly ResourceManager ResourceManager = new ResourceManager(
        "Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Assets.LanguageResourcesVeiculo",
        typeof(LanguageResourcesVeiculo).Assembly);

    public static CultureInfo Culture { get; set; }

    public static string ErroObterDispositivoControlando => ResourceManager.GetString(nameof(ErroObterDispositivoControlando), Culture);

    public static string ErroObterDispositivoAplicando => ResourceManager.GetString(nameof(ErroObterDispositivoAplicando), Culture);

    public static string ErroDeslocadoImplementoFechandoAplicacao => ResourceManager.GetString(nameof(ErroDeslocadoImplementoFechandoAplicacao), Culture);
}
