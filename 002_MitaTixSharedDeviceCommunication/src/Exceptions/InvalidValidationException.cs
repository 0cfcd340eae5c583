using System;

namespace MitaTix.Shared.DeviceCommunication.Exceptions
{
    /// <summary>
    /// Thrown by ConfigModel.Save while a property still has validation errors.
    /// </summary>
    public class InvalidValidationException : Exception
    {
        public InvalidValidationException(string invalidProperty)
            : base("Invalid value: " + invalidProperty)
        {
            InvalidProperty = invalidProperty;
        }

        public string InvalidProperty { get; }
    }
}
