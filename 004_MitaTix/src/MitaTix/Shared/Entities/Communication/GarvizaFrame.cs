using System;

namespace MitaTix.Shared.Entities.Communication
{
    /// <summary>
    /// The bus frame: [address][function][data...][CRC16 high][CRC16 low], CRC-16 (Modbus:
    /// polynomial 0xA001 reflected, start 0xFFFF) over address, function and data. An error
    /// reply carries function | 0x80 and one error-code byte. Both the protocol classes and
    /// the demo device build and check frames here.
    /// </summary>
    public static class GarvizaFrame
    {
        public const byte ErrorFlag = 0x80;

        public static ushort Crc16(byte[] buffer, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        public static byte[] Build(byte address, byte function, byte[] data)
        {
            data = data ?? new byte[0];
            var frame = new byte[data.Length + 4];
            frame[0] = address;
            frame[1] = function;
            Array.Copy(data, 0, frame, 2, data.Length);
            var crc = Crc16(frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            return frame;
        }

        /// <summary>True when the last two bytes are the CRC of the rest.</summary>
        public static bool IsValid(byte[] frame, int count)
        {
            if (count < 4)
                return false;
            var crc = Crc16(frame, 0, count - 2);
            return frame[count - 2] == (byte)(crc >> 8) && frame[count - 1] == (byte)crc;
        }

        /// <summary>The data bytes between function and CRC.</summary>
        public static byte[] Data(byte[] frame, int count)
        {
            var data = new byte[count - 4];
            Array.Copy(frame, 2, data, 0, data.Length);
            return data;
        }
    }
}
