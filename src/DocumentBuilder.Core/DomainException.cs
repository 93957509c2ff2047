/*
 * An exception subclass whose only constructor passes a message to Exception.
 */
using System;

namespace DocumentBuilder.Core
{
    public class DomainException : Exception
    {
        public DomainException(string message) : base(message) { }
    }
}
