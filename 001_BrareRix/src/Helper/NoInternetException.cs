/*
 * Exception that carries only a message, for signalling a missing connection.
 */
using System;

namespace BrareRix.Helper
{
    public class NoInternetException : Exception
    {
        public NoInternetException(string message) : base(message)
        {
        }
    }
}
