// Stand-in for the program's application-model base: one boom section of the running controller.
using System.ComponentModel;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.ComponentesTeorico;

namespace Solribex.Maquina.Controladores.ModeloAplicacao;

/// <summary>
/// One boom section: its place (counted from 1), width in metres, label and on/off. A view binds
/// <see cref="Status"/> to the section's toggle and hands the section to
/// <c>ComandoAlterarStatusSecao</c> with the requested state already set.
/// </summary>
public class ConfiguracaoSecao : INotifyPropertyChanged
{
    private bool status;

    protected ConfiguracaoSecao(LocalControlador local, float distancia, string nome, bool status)
    {
        Local = local;
        Distancia = distancia;
        Nome = nome;
        this.status = status;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public LocalControlador Local { get; }

    public float Distancia { get; }

    public string Nome { get; }

    public bool Status
    {
        get => status;
        set
        {
            if (status == value)
                return;
            status = value;
            OnPropertyChanged(nameof(Status));
        }
    }

    protected void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public override string ToString() => $"{Nome} ({Distancia} m): {(Status ? "ligada" : "desligada")}";
}
