// Stand-in for the maker's native-access library: the machine's serial ports.
using System.IO.Ports;

namespace Solribex.Framework.Infraestrutura.Native;

/// <summary>
/// A host service giving the machine's serial port names. It may throw when the system cannot list them.
/// </summary>
public class SerialPortFactory
{
    public virtual IEnumerable<string> GetPortNames() => SerialPort.GetPortNames();
}
