/*
 * Exception for a reached data limit; the parameterless constructor supplies a fixed upgrade
 * message, while the others forward a custom message and inner exception to Exception.
 */
using System;

namespace PriroRo.Organizer.IDataAccess
{
    public class AccountQuotaExceededException : Exception
    {
        public AccountQuotaExceededException() : base("You have reached your plan data limit. Please upgrade your account.")
        { }

        public AccountQuotaExceededException(string message) : base(message)
        {
        }

        public AccountQuotaExceededException(string message, Exception inner) : base(message, inner)
        {
        }

    }
}
