using System.IO.Ports;
using Garviza.IO.Communication;

namespace Datasuite.Services
{
    /// <summary>
    /// The serial port of a device found by the search, as the program's device services use it.
    /// </summary>
    public class SerialDatasuiteCommunication : SerialCommunication
    {
        public SerialDatasuiteCommunication(SerialPort port) : base(port)
        {
        }
    }
}
