using System;
using System.IO;

namespace Garviza.IO.Communication.Exceptions
{
    /// <summary>
    /// A reply arrived whose CRC does not match its bytes.
    /// </summary>
    public class crcException : Exception
    {
        public crcException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The device answered with an error reply (function | 0x80) and this error code: an I/O
    /// error of that request, the port itself still works.
    /// </summary>
    public class GarvizaDeviceException : IOException
    {
        public byte Function { get; }
        public byte ErrorCode { get; }

        public GarvizaDeviceException(byte function, byte errorCode)
            : base("Device error " + errorCode + " on function " + function)
        {
            Function = function;
            ErrorCode = errorCode;
        }
    }
}
