/*
 * Exception type for a failed export that can carry the underlying cause.
 */
using System;

namespace MitaTix.Shared.Export.Exceptions
{
    public class ExportFailedException : Exception
    {
        /// <summary>
        /// No parameterless constructor exists, so callers always pass a message argument.
        /// </summary>
        public ExportFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ExportFailedException(string message) : base(message)
        { 
        }
    }
}
