/*
 * Exception type for an unsupported device, offering the parameterless, message and
 * message-with-cause constructors.
 */
using System;

namespace MitaTix.Shared.Export.Exceptions
{
   public class DeviceNotSupportedException : Exception
    {
        public DeviceNotSupportedException() { }
        public DeviceNotSupportedException(string message) : base(message) { }
        /// <summary>
        /// Keeps the wrapped exception reachable through InnerException.
        /// </summary>
        public DeviceNotSupportedException(string message, Exception inner) : base(message, inner) { }
    }
}
