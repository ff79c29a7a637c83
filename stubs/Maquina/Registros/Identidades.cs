// Stand-in for the program's message types: the identities of devices, applications, controllers and works, and the event that a work changed.
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    /// <summary>A device (a terminal, a controller board). Equal when the values are.</summary>
    public sealed record IdentidadeDispositivo(Guid Valor);

    /// <summary>One run of a device, from power-on to power-off.</summary>
    public sealed record IdentidadeSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo, Guid Valor);

    /// <summary>This terminal's device and its current run.</summary>
    public sealed record SessaoDoDispositivo(IdentidadeSessaoDoDispositivo Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados
{
    /// <summary>The application installed on the terminal; <c>()</c> is the empty identity.</summary>
    public sealed record IdentidadeAplicativo(Guid Valor)
    {
        public IdentidadeAplicativo() : this(Guid.Empty)
        {
        }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Dados
{
    /// <summary>A work as seen by one application type.</summary>
    public sealed record IdentidadeTrabalhoPorAplicacao(IdentidadeTrabalho IdentidadeTrabalho, IdentidadeTipoAplicacao IdentidadeTipoAplicacao);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados
{
    /// <summary>An application type (vehicle, sprayer, ...). Equal when the names are.</summary>
    public sealed record IdentidadeTipoAplicacao(string Nome);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    /// <summary>
    /// A controller mode within an application type; for the vehicle 0 is Nenhum, 1 Guia and 2 Piloto.
    /// <c>()</c> is the empty identity (no application type, value 0).
    /// </summary>
    public sealed record IdentidadeTipoControlador(IdentidadeTipoAplicacao? IdentidadeTipoAplicacao, int Valor)
    {
        public IdentidadeTipoControlador() : this(null, 0)
        {
        }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Controladores.Dados
{
    /// <summary>Which controller mode runs on which device.</summary>
    public sealed record IdentidadeControlador(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao Veiculo { get; } = new IdentidadeTipoAplicacao("Veiculo");
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador
{
    /// <summary>The vehicle's controller modes; the values are those of <see cref="IdentidadeTipoControlador.Valor"/>.</summary>
    public enum IdentidadeTipoControladorVeiculo
    {
        Nenhum = 0,
        Guia = 1,
        Piloto = 2,
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados
{
    public sealed record IdentidadeTrabalho(Guid Valor);

    /// <summary>The field outline of a work, a closed line (the last point repeats the first).</summary>
    public sealed record Contorno(Solribex.Mathematics.Model.Geographic.GeoPolyLine2D GeoPolyLine2D);

    /// <summary>A work (a field job) with its outline.</summary>
    public sealed record Trabalho(IdentidadeTrabalho Identidade, Contorno Contorno);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos
{
    /// <summary>A work changed (its outline, say); it carries the work as it is now.</summary>
    public sealed record TrabalhoAlterado(Trabalho Trabalho);
}
