// Stand-in for the program's message types: the warnings the record store answers.
namespace Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo
{
    public enum AvisosDispositivoAplicativo
    {
        Todos_Ok = 0,
        Dispositivo_Nao_Encontrado,
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    public enum AvisosDispositivoControlando
    {
        Todos_Ok = 0,
        Dispositivo_Nao_Encontrado,
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando
{
    public enum AvisosDispositivoAplicando
    {
        Todos_Ok = 0,
        Dispositivo_Nao_Encontrado,
    }
}
