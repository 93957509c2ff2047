/*
 * Defines an exception type that carries only a message, passed through to Exception.
 */
using System;

namespace DocumentBuilder.Core
{
    public class DomainException : Exception
    {
        public DomainException(string message) : base(message)
        {

        }
    }
}
