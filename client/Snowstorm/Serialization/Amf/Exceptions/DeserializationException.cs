/*
 * Exception for deserialization errors; its three constructors pass the message and inner
 * exception straight to Exception.
 */
using System;

namespace Snowstorm.Serialization.Amf.Exceptions
{
    public class DeserializationException : Exception
    {
        public DeserializationException() : base() { }
        public DeserializationException(string message) : base(message) { }
        public DeserializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
