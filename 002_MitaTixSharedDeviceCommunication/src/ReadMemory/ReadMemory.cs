/*
 * Produces a text dump of device registers by building an ordered register list and then
 * requesting each entry in Dump. Identification and Configuration are lazy fixed sequences.
 * Records is not lazy: it reads the record table while the list is built, so the device is queried
 * before Dump starts and before any cancellation check. Dump writes a comment line, then one line
 * per register that answers, and reports progress after every register whether it answered or not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Garviza.IO.Communication.Exceptions;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ReadMemory
{
    /// <summary>
    /// Dumps the device's registers as lines "F&lt;function&gt; [&lt;index hex&gt;] &lt;data hex&gt;", the
    /// format the demo device reads, so a dump replays as a demo device. The memory dump holds the
    /// identification, the record table and every record page; with the configuration it also
    /// holds channels, coefficients, config bytes, status, texts and the event trigger. Registers
    /// the device does not have (error reply) are left out.
    /// </summary>
    public class ReadMemory : IReadMemory
    {
        /// <summary>
        /// Raised once per register with an integer percent of the list, reaching 100 at the end.
        /// </summary>
        public event EventHandler<int> ProgressChanged;

        public string[] ReadWholeMemory(IDevice device, CancellationToken cancellationToken = default)
        {
            // The dump order is identification, then records; the configuration variant puts its
            // registers between the two.
            return Dump(device, Identification().Concat(Records(device)).ToList(), cancellationToken);
        }

        public string[] ReadWholeMemoryAndConfiguration(IDevice device, CancellationToken cancellationToken = default)
        {
            return Dump(device, Identification().Concat(Configuration()).Concat(Records(device)).ToList(), cancellationToken);
        }

        private string[] Dump(IDevice device, List<Register> registers, CancellationToken cancellationToken)
        {
            // The first line starts with "# "; a null DeviceInfo leaves an empty name before the
            // id.
            var lines = new List<string> { "# " + device.DeviceInfo?.Name + " " + device.Id };
            for (var i = 0; i < registers.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var register = registers[i];
                // Only a GarvizaDeviceException skips a register. Any other exception, including
                // the cancellation check, ends the whole dump.
                try
                {
                    var data = GarvizaProtocol.Request(device.Communication, device.Address, register.Function, register.Index, register.Length);
                    // the demo device keeps its address (F66) without an index
                    var index = register.Function == 66 ? new byte[0] : register.Index;
                    // A coefficient register with index 0x41 gives "F30 [41]" followed by its four
                    // reply bytes in hex.
                    lines.Add($"F{register.Function} [{Hex(index)}] {Hex(data)}");
                }
                catch (GarvizaDeviceException)
                {
                }

                // Progress is also reported after skipped registers, so it still reaches 100.
                ProgressChanged?.Invoke(this, 100 * (i + 1) / registers.Count);
            }

            return lines.ToArray();
        }

        private static IEnumerable<Register> Identification()
        {
            // Four bytes of F48, the same identification reply that ReadDeviceInfos reads class,
            // group and firmware from.
            yield return new Register(48, new byte[0], 4);
            yield return new Register(66, new byte[] { 0 }, 1);
            yield return new Register(69, new byte[0], 4);
        }

        private static IEnumerable<Register> Configuration()
        {
            yield return new Register(100, new byte[] { 2 }, 5);
            yield return new Register(100, new byte[] { 3 }, 5);
            foreach (var channel in GarvizaProtocol.ChannelSlots)
                yield return new Register(73, new[] { GarvizaProtocol.BusNumber(channel) }, 4);
            // Each slot gives five coefficient indices: 0x30+slot, plus the pairs at 0x40+2·slot
            // and 0x50+2·slot. Slot 1 gives 0x31, 0x42, 0x43, 0x52 and 0x53.
            for (var slot = 0; slot < GarvizaProtocol.ChannelSlots.Length; slot++)
                foreach (var coefficient in new[] { 0x30 + slot, 0x40 + 2 * slot, 0x41 + 2 * slot, 0x50 + 2 * slot, 0x51 + 2 * slot })
                    yield return new Register(30, new[] { (byte)coefficient }, 4);
            // Ten more coefficients follow, at indices 0x70 to 0x79 inclusive.
            for (var coefficient = 0x70; coefficient <= 0x79; coefficient++)
                yield return new Register(30, new[] { (byte)coefficient }, 4);
            foreach (var config in new byte[] { 0x70, 0x71, 0x72, 0x73, 0x74, 0x80 })
                yield return new Register(32, new[] { config }, 1);
            // One request per F92 index, each at the length that GarvizaProtocol lists for it.
            foreach (var status in GarvizaProtocol.F92Lengths)
                yield return new Register(92, new[] { status.Key }, status.Value);
            // Text pages 0 to 6, seven requests of one text page each.
            for (byte text = 0; text <= 6; text++)
                yield return new Register(110, new[] { text }, GarvizaProtocol.TextPageSize);
            yield return new Register(114, new byte[0], 14);
        }

        /// <summary>
        /// The record count, the record entries and the pages they cover (read here to list them).
        /// </summary>
        private static IEnumerable<Register> Records(IDevice device)
        {
            var count = GarvizaProtocol.F96(device.Communication, device.Address, 0)[0];
            var registers = new List<Register> { new Register(96, new byte[] { 0 }, 1) };
            // A sorted set drops the pages shared by overlapping records and orders them
            // ascending. Records on pages 10–12 and 11–13 dump pages 10, 11, 12 and 13 once each.
            var pages = new SortedSet<int>();
            for (var n = 1; n <= count; n++)
            {
                registers.Add(new Register(96, new[] { (byte)n }, GarvizaProtocol.RecordEntrySize));
                var entry = GarvizaProtocol.F96(device.Communication, device.Address, (byte)n);
                var first = GarvizaProtocol.ToUInt16(entry, 0);
                // A page count of 0 adds no pages for that record.
                pages.UnionWith(Enumerable.Range(first, GarvizaProtocol.ToUInt16(entry, 2)));
            }

            // Each page number is sent as a 16-bit index.
            registers.AddRange(pages.Select(p => new Register(97, GarvizaProtocol.FromUInt16(p), GarvizaProtocol.PageSize)));
            return registers;
        }

        private static string Hex(byte[] bytes)
        {
            // Upper-case hex bytes separated by spaces; an empty array gives an empty string,
            // which writes "[]" for index-less registers.
            return string.Join(" ", bytes.Select(x => x.ToString("X2")));
        }

        private class Register
        {
            public Register(byte function, byte[] index, int length)
            {
                Function = function;
                Index = index;
                Length = length;
            }

            public byte Function { get; }
            public byte[] Index { get; }
            public int Length { get; }
        }
    }
}
