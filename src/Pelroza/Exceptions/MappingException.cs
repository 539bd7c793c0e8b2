/*
 * Exception subclass that only forwards a message to the base Exception.
 */
using System;

namespace Pelroza.Exceptions
{
    public class MappingException : Exception
    {
        public MappingException(string message)
            : base(message)
        {
        }
    }
}
