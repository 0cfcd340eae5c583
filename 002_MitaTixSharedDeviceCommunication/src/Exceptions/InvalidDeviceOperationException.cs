using System;

namespace MitaTix.Shared.DeviceCommunication.Exceptions
{
    /// <summary>
    /// A device operation that the device's current settings do not allow.
    /// </summary>
    public class InvalidDeviceOperationException : Exception
    {
        public InvalidDeviceOperationException(string message) : base(message)
        {
        }
    }
}
