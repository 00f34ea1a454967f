/*
 * Exception for a failed attempt to open a database connection; the tests expect
 * DBConnector.Connect to throw it when no server answers on the given port.
 */
using System;

namespace Talvitra.Database
{
    [Serializable]
    public class CouldNotConnectToDBException : Exception
    {
        public CouldNotConnectToDBException() { }

        public CouldNotConnectToDBException(string message)
            : base(message) { }

        public CouldNotConnectToDBException(string message, Exception inner)
            : base(message, inner) { }

        protected CouldNotConnectToDBException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
