/*
 * Exception for a failed attempt to close a database connection, with the usual four constructors.
 */
using System;

namespace Talvitra.Database
{
    [Serializable]
    public class CouldNotDisconnectFromTheDBException : Exception
    {
        public CouldNotDisconnectFromTheDBException() { }

        public CouldNotDisconnectFromTheDBException(string message)
            : base(message) { }

        public CouldNotDisconnectFromTheDBException(string message, Exception inner)
            : base(message, inner) { }

        /// <summary>
        /// Deserialization constructor: together with [Serializable] it lets a formatter rebuild
        /// the exception from SerializationInfo.
        /// </summary>
        protected CouldNotDisconnectFromTheDBException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
