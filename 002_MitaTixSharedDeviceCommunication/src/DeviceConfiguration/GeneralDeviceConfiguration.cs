using System;
using System.Linq;
using System.Text;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.DeviceConfiguration
{
    /// <summary>
    /// Device name and comment in the text register F110: page 0 holds the name, pages 1 to 6 the
    /// comment, each zero padded to 64 bytes. The texts are Latin-1, one byte per character, so a
    /// name under 64 and a comment under 384 characters fit whole.
    /// </summary>
    public class GeneralDeviceConfiguration : IGeneralDeviceConfiguration
    {
        private const int CommentPages = 6;
        private static readonly Encoding TextEncoding = Encoding.GetEncoding(28591);

        public void WriteDeviceName(IDevice device, string name)
        {
            GarvizaProtocol.F111(device.Communication, device.Address, 0, TextEncoding.GetBytes(name ?? string.Empty));
        }

        public string ReadDeviceName(IDevice device)
        {
            return Decode(GarvizaProtocol.F110(device.Communication, device.Address, 0));
        }

        /// <summary>
        /// Writes every comment page, so a shorter comment clears the rest.
        /// </summary>
        public void WriteDeviceComment(IDevice device, string comment)
        {
            var bytes = TextEncoding.GetBytes(comment ?? string.Empty);
            for (byte page = 1; page <= CommentPages; page++)
            {
                var start = (page - 1) * GarvizaProtocol.TextPageSize;
                GarvizaProtocol.F111(device.Communication, device.Address, page,
                    bytes.Skip(start).Take(GarvizaProtocol.TextPageSize).ToArray());
            }
        }

        /// <summary>
        /// Reads pages until one ends in zero padding.
        /// </summary>
        public string ReadDeviceComment(IDevice device)
        {
            var bytes = new byte[0];
            for (byte page = 1; page <= CommentPages; page++)
            {
                var text = GarvizaProtocol.F110(device.Communication, device.Address, page);
                bytes = GarvizaProtocol.Join(bytes, text);
                if (Array.IndexOf(text, (byte)0) >= 0)
                    break;
            }

            return Decode(bytes);
        }

        private static string Decode(byte[] text)
        {
            var length = Array.IndexOf(text, (byte)0);
            return TextEncoding.GetString(text, 0, length < 0 ? text.Length : length);
        }
    }
}
