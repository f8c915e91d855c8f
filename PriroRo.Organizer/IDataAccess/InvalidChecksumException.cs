/*
 * Exception for a failed upload; the parameterless constructor supplies a retry message, the
 * others forward message and inner exception to Exception.
 */
using System;

namespace PriroRo.Organizer.IDataAccess
{
    public class InvalidChecksumException : Exception
    {
        public InvalidChecksumException() : base("File was not uploaded properly. Please try again.")
        { }

        public InvalidChecksumException(string message) : base(message)
        {
        }

        public InvalidChecksumException(string message, Exception inner) : base(message, inner)
        {
        }

    }
}
