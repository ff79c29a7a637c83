using System.Linq;

using Solribex.Mathematics.Model.Dimensions.PlaneAngle;

namespace Solribex.Maquina.Controladores.ModeloAplicacao.Veiculo.Utils;

/// <summary>
/// Heading history that recomputes the mean heading after every insert.
/// </summary>
public class HeadingBuffer(int size) : CircularBuffer<ArcDegree>(size)
{
    public ArcDegree AverageHeading { get; private set; }

    public new void AddToLastPosition(ArcDegree heading)
    {
        base.AddToLastPosition(heading);

        // This is the plain arithmetic mean of degree values over all storage slots, divided by
        // the filled count.
        AverageHeading = new ArcDegree(array.Sum(x => x.Value) / Length);
    }

    public new void Add(ArcDegree heading)
    {
        base.Add(heading);

        AverageHeading = new ArcDegree(array.Sum(x => x.Value) / Length);
    }

    /// <summary>
    /// The average is reset before the buffer is emptied.
    /// </summary>
    public new void Clear()
    {
        AverageHeading = ArcDegree.Zero;
        base.Clear();
    }
}
