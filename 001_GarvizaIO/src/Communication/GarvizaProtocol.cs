using System;
using Garviza.IO.Communication.Exceptions;
using MitaTix.Shared.Entities.Communication;

namespace Garviza.IO.Communication
{
    /// <summary>
    /// The request/reply bus protocol on one port. Every function goes through Request, the single
    /// transaction that both this class and MitaTix.Shared.DeviceCommunication use.
    /// </summary>
    public class GarvizaProtocol
    {
        public GarvizaProtocol(ICommunication com)
        {
            Com = com;
        }

        public ICommunication Com { get; }

        /// <summary>
        /// Sends [address][function][data][crc] and returns the data bytes of the reply. The port is
        /// opened and closed for this call only (open/close are counted per sender), stale input is
        /// dropped first. A reply with function | 0x80 carries one error byte.
        /// </summary>
        /// <exception cref="TimeoutException">no (complete) answer</exception>
        /// <exception cref="crcException">the reply's CRC is wrong</exception>
        /// <exception cref="GarvizaDeviceException">the device answered with an error reply</exception>
        public static byte[] Request(MitaTix.Shared.Entities.Communication.ICommunication com, byte address,
            byte function, byte[] data, int replyDataLength)
        {
            var sender = new object();
            lock (com)
            {
                com.open(sender);
                try
                {
                    com.discardInBuffer();
                    var frame = GarvizaFrame.Build(address, function, data);
                    com.write(frame, 0, frame.Length);

                    var reply = new byte[Math.Max(replyDataLength + 4, 5)];
                    ReadExactly(com, reply, 0, 2);
                    if ((reply[1] & GarvizaFrame.ErrorFlag) != 0)
                    {
                        ReadExactly(com, reply, 2, 3);
                        CheckCrc(reply, 5, function);
                        throw new GarvizaDeviceException(function, reply[2]);
                    }
                    ReadExactly(com, reply, 2, replyDataLength + 2);
                    CheckCrc(reply, replyDataLength + 4, function);
                    return GarvizaFrame.Data(reply, replyDataLength + 4);
                }
                finally
                {
                    com.close(sender);
                }
            }
        }

        private static void ReadExactly(MitaTix.Shared.Entities.Communication.ICommunication com, byte[] buffer,
            int offset, int count)
        {
            while (count > 0)
            {
                var n = com.read(buffer, offset, count);
                if (n <= 0)
                {
                    throw new TimeoutException("No answer on " + com.Name);
                }
                offset += n;
                count -= n;
            }
        }

        private static void CheckCrc(byte[] reply, int count, byte function)
        {
            if (!GarvizaFrame.IsValid(reply, count))
            {
                throw new crcException("CRC error in the reply to function " + function);
            }
        }

        /// <summary>A big-endian IEEE float at offset.</summary>
        public static float ToFloat(byte[] bytes, int offset)
        {
            var b = new byte[4];
            Array.Copy(bytes, offset, b, 0, 4);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(b);
            }
            return BitConverter.ToSingle(b, 0);
        }

        /// <summary>A big-endian unsigned 32-bit number at offset.</summary>
        public static uint ToUInt32(byte[] bytes, int offset)
        {
            return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
        }

        /// <summary>Identification: class, group, firmware year, firmware week.</summary>
        public byte[] F48(byte address)
        {
            return Request(Com, address, 48, null, 4);
        }

        /// <summary>The identification asked for with raised access; same reply as F48.</summary>
        public byte[] F48I(byte address)
        {
            return F48(address);
        }

        /// <summary>Sets the bus address (0 only reads it) and returns the address the device has.</summary>
        public byte F66(byte address, byte newAddress)
        {
            return Request(Com, address, 66, new[] { newAddress }, 1)[0];
        }

        /// <summary>The serial number, 4 bytes big-endian.</summary>
        public long F69(byte address)
        {
            return ToUInt32(Request(Com, address, 69, null, 4), 0);
        }

        /// <summary>One 5-byte configuration block.</summary>
        public byte[] F100(byte address, byte block)
        {
            return Request(Com, address, 100, new[] { block }, 5);
        }

        /// <summary>One 5-byte switch-module block.</summary>
        public byte[] F106(byte address, byte block)
        {
            return Request(Com, address, 106, new[] { block }, 5);
        }

        /// <summary>A float coefficient by its address.</summary>
        public double F30(byte address, byte coefficient)
        {
            return ToFloat(Request(Com, address, 30, new[] { coefficient }, 4), 0);
        }

        /// <summary>The current value of a channel.</summary>
        public double F73(byte address, byte channel)
        {
            return ToFloat(Request(Com, address, 73, new[] { channel }, 4), 0);
        }
    }
}
