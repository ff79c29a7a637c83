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

        // The mean direction of the filled headings: the angle of the sum of their unit vectors,
        // so 350 and 10 degrees average to north, not south.
        AverageHeading = new ArcDegree(MathUtils.GetVectorAngle(this.Sum(x => Math.Cos(x.Value * Math.PI / 180)), this.Sum(x => Math.Sin(x.Value * Math.PI / 180))));
    }

    public new void Add(ArcDegree heading)
    {
        base.Add(heading);

        AverageHeading = new ArcDegree(MathUtils.GetVectorAngle(this.Sum(x => Math.Cos(x.Value * Math.PI / 180)), this.Sum(x => Math.Sin(x.Value * Math.PI / 180))));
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
