/*
 * Exception subclass with two constructors: a message alone, or a message with an inner exception
 * kept as InnerException.
 */
using System;

namespace Pelroza.Exceptions
{
    public class PelrozaConfigerException : Exception
    {
        public PelrozaConfigerException(string message)
            : base(message)
        {
        }

        public PelrozaConfigerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
