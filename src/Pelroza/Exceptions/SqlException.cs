/*
 * Exception subclass whose single constructor forwards a message to Exception.
 */
using System;

namespace Pelroza.Exceptions
{
    public class SqlException : Exception
    {
        public SqlException(string message)
            : base(message)
        {
        }
    }
}
