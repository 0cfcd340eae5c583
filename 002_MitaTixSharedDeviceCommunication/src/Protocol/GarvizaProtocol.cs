using System;
using System.Collections.Generic;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Communication;

namespace MitaTix.Shared.DeviceCommunication.Protocol
{
    /// <summary>
    /// The bus functions the device services use, one static method per function. Every call goes
    /// through Garviza.IO's GarvizaProtocol.Request, which frames, checks the CRC and throws on a
    /// timeout or an error reply. A read function R takes its index bytes; the write function R+1
    /// takes the same index followed by the new data and replies with no data.
    ///
    /// Register map (index bytes in brackets, multi-byte numbers big-endian, times are seconds since
    /// 2000-01-01 in the device's own clock, floats are 4-byte IEEE). A channel's bus number n is
    /// the device's own (P1 1, P2 2, T 3, TOB1 4, TOB2 5, ConTc 10, ConRaw 11); its slot s is
    /// its place in ChannelSlots. A remote transmission unit's channel n is its input 100+n
    /// (Input101Relative, Input103Barometric), with channel n's slot. A channel position k is its
    /// place in the device's channel list.
    /// <code>
    /// F48  []        4   class, group, firmware year, firmware week
    /// F69  []        4   serial number
    /// F100 [02]      5   channels: bit n of byte 0 | byte 1 (n = 1..5) = channel n present,
    ///                    byte 1 bit 7 = ConTc and ConRaw present
    /// F73  [n]       4   float: current value of channel n (base unit)
    /// F30  [a]       4   float coefficient, written with F31:
    ///                    0x30+s  manometer zero, 0x40+2s offset, 0x41+2s gain,
    ///                    0x50+2s minimum, 0x51+2s maximum of the channel in slot s;
    ///                    0x70 installation length, 0x71 height of wellhead above sea level,
    ///                    0x72 water offset, 0x73 density, 0x74 gravity, 0x75 form factor,
    ///                    0x76 form width, 0x77 form angle, 0x78 relative wall height,
    ///                    0x79 cup size of the rain catcher
    /// F32  [a]       1   config byte, written with F33:
    ///                    0x70 water calculation active (0/1), 0x71 calculation type
    ///                    (DeviceCalculationType value), 0x72 hydrostatic channel position k,
    ///                    0x73 barometric channel position k, 0x74 compensate pressure (0/1),
    ///                    0x80 conductivity measuring range in mS/cm
    /// F92  [i]           status, time and recording, written with F93:
    ///      [01]      2   status: byte 0 = 0x01 charging, 0x02 peak mode, 0x04 record error;
    ///                    byte 1 = 0x20 recording, 0x40 waiting for start (0x60 = armed)
    ///      [02]      1   battery level in percent
    ///      [03]      4   device clock
    ///      [04]      4   record start time
    ///      [05]      4   memory size in pages
    ///      [06]      1   memory mode: 0 stops when full, 1 endless
    ///      [07]      2   trigger, byte 1: 0x01 primary interval active, 0x02 secondary interval
    ///                    active (TEmin), bits 0x3C the trigger event (TE1) as its RecordingEvent
    ///                    value (2 absolute, 3 bigger than, 4 low, 5 wet; 0 none)
    ///      [08]      4   primary (measurement) interval in milliseconds
    ///      [09]      2   recorded channels: bit k = channel position k
    ///      [0A]      8   EUI (IoT devices)
    ///      [0B]      1   connection type id (IoT devices)
    /// F95  [c]       0   command: c = 2s sets the channel in slot s to zero
    /// F96  [00]      1   number of records in memory
    ///      [r]      18   record r (1..count): first page (2), page count (2), start time (4),
    ///                    time of the last data set (4), interval in ms (4), recorded channel
    ///                    positions (2, bit k = position k)
    /// F97  [p p]    64   memory page p: package type (GarvizaDataPackageType), used 4-byte slots
    ///                    (0..14), 2 spare bytes, time of the first data set (4), 14 slots.
    ///                    DataPackage: data sets follow each other at the record's interval.
    ///                    DataPackageWithDeltaTime: every data set after the first is preceded by
    ///                    a slot with its seconds after the page time. A data set holds one float
    ///                    per recorded channel (NaN = no value). Text, empty and error pages hold
    ///                    no values.
    /// F110 [i]      64   text, written with F111, zero padded Latin-1: [00] device name,
    ///                    [01]..[06] device comment in pages of 64 bytes
    /// F114 []       14   event trigger, written with F115: detection interval s (2), event
    ///                    triggered interval s (2), measurements for average (1), trigger channel
    ///                    position k (1), primary value (4), secondary value (4)
    /// </code>
    /// </summary>
    public static class GarvizaProtocol
    {
        public const int PageSize = 64;
        public const int RecordEntrySize = 18;
        public const int TextPageSize = 64;

        private static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        /// <summary>Reply length of each F92 register.</summary>
        public static readonly Dictionary<byte, int> F92Lengths = new Dictionary<byte, int>
        {
            { 0x01, 2 }, { 0x02, 1 }, { 0x03, 4 }, { 0x04, 4 }, { 0x05, 4 }, { 0x06, 1 },
            { 0x07, 2 }, { 0x08, 4 }, { 0x09, 2 }, { 0x0A, 8 }, { 0x0B, 1 }
        };

        /// <summary>The channels that have coefficient slots, in slot order.</summary>
        public static readonly ChannelType[] ChannelSlots =
        {
            ChannelType.P1, ChannelType.P2, ChannelType.T, ChannelType.TOB1, ChannelType.TOB2, ChannelType.ConTc, ChannelType.ConRaw
        };

        /// <summary>The bus number of the channel in each slot.</summary>
        private static readonly byte[] BusNumbers = { 1, 2, 3, 4, 5, 10, 11 };

        /// <summary>The coefficient slot of a channel; a remote unit's input 100+n has channel n's slot.</summary>
        public static int Slot(ChannelType channel)
        {
            var slot = channel >= ChannelType.Input101Relative && channel <= ChannelType.Input101CompensatedRelative
                ? Array.IndexOf(BusNumbers, (byte)(channel - 100)) : Array.IndexOf(ChannelSlots, channel);
            if (slot < 0)
                throw new ArgumentException("No coefficients for channel " + channel, nameof(channel));
            return slot;
        }

        /// <summary>The bus number n of a channel (F100 bit n, F73 [n]).</summary>
        public static byte BusNumber(ChannelType channel) => BusNumbers[Slot(channel)];

        public static byte[] Request(ICommunication com, byte address, byte function, byte[] data, int replyDataLength)
        {
            return global::Garviza.IO.Communication.GarvizaProtocol.Request(com, address, function, data, replyDataLength);
        }

        public static float F30(ICommunication com, byte address, byte register)
        {
            return ToFloat(Request(com, address, 30, new[] { register }, 4), 0);
        }

        public static void F31(ICommunication com, byte address, byte register, float value)
        {
            Request(com, address, 31, Join(new[] { register }, FromFloat(value)), 0);
        }

        public static byte F32(ICommunication com, byte address, byte register)
        {
            return Request(com, address, 32, new[] { register }, 1)[0];
        }

        public static void F33(ICommunication com, byte address, byte register, byte value)
        {
            Request(com, address, 33, new[] { register, value }, 0);
        }

        public static byte[] F48(ICommunication com, byte address)
        {
            return Request(com, address, 48, new byte[0], 4);
        }

        public static long F69(ICommunication com, byte address)
        {
            return ToUInt32(Request(com, address, 69, new byte[0], 4), 0);
        }

        public static float F73(ICommunication com, byte address, ChannelType channel)
        {
            return ToFloat(Request(com, address, 73, new[] { BusNumber(channel) }, 4), 0);
        }

        public static byte[] F100(ICommunication com, byte address, byte block)
        {
            return Request(com, address, 100, new[] { block }, 5);
        }

        public static byte[] F92(ICommunication com, byte address, byte index)
        {
            return Request(com, address, 92, new[] { index }, F92Lengths[index]);
        }

        public static void F93(ICommunication com, byte address, byte index, byte[] data)
        {
            Request(com, address, 93, Join(new[] { index }, data), 0);
        }

        /// <summary>
        /// Reads F92 [index], replaces the bits of mask in byte byteIndex with value and writes
        /// the register back with F93.
        /// </summary>
        public static void F93Bits(ICommunication com, byte address, byte index, int byteIndex, byte mask, byte value)
        {
            var data = F92(com, address, index);
            data[byteIndex] = (byte)(data[byteIndex] & ~mask | value & mask);
            F93(com, address, index, data);
        }

        public static void F95(ICommunication com, byte address, byte command)
        {
            Request(com, address, 95, new[] { command }, 0);
        }

        public static byte[] F96(ICommunication com, byte address, byte index)
        {
            return Request(com, address, 96, new[] { index }, index == 0 ? 1 : RecordEntrySize);
        }

        public static byte[] F97(ICommunication com, byte address, int page)
        {
            return Request(com, address, 97, new[] { (byte)(page >> 8), (byte)page }, PageSize);
        }

        public static byte[] F110(ICommunication com, byte address, byte index)
        {
            return Request(com, address, 110, new[] { index }, TextPageSize);
        }

        public static void F111(ICommunication com, byte address, byte index, byte[] text)
        {
            var data = new byte[TextPageSize];
            Array.Copy(text, data, Math.Min(text.Length, TextPageSize));
            Request(com, address, 111, Join(new[] { index }, data), 0);
        }

        public static byte[] F114(ICommunication com, byte address)
        {
            return Request(com, address, 114, new byte[0], 14);
        }

        public static void F115(ICommunication com, byte address, byte[] data)
        {
            Request(com, address, 115, data, 0);
        }

        #region byte layouts

        public static DateTime ToDateTime(byte[] bytes, int offset)
        {
            return Epoch.AddSeconds(ToUInt32(bytes, offset));
        }

        public static byte[] FromDateTime(DateTime time)
        {
            return FromUInt32((uint)(time - Epoch).TotalSeconds);
        }

        public static uint ToUInt32(byte[] bytes, int offset)
        {
            return global::Garviza.IO.Communication.GarvizaProtocol.ToUInt32(bytes, offset);
        }

        public static byte[] FromUInt32(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static int ToUInt16(byte[] bytes, int offset)
        {
            return bytes[offset] << 8 | bytes[offset + 1];
        }

        public static byte[] FromUInt16(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        public static float ToFloat(byte[] bytes, int offset)
        {
            return global::Garviza.IO.Communication.GarvizaProtocol.ToFloat(bytes, offset);
        }

        /// <summary>A measured value; NaN marks a missing one.</summary>
        public static double? ToValue(float value)
        {
            return float.IsNaN(value) ? (double?)null : value;
        }

        public static byte[] FromFloat(float value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public static byte[] Join(byte[] first, byte[] second)
        {
            var joined = new byte[first.Length + second.Length];
            first.CopyTo(joined, 0);
            second.CopyTo(joined, first.Length);
            return joined;
        }

        #endregion
    }
}
