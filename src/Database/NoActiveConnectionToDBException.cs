/*
 * Exception the database connector throws when its connection object is null or Ping() fails; the
 * four constructors follow the standard exception pattern, including serialization.
 */
using System;

namespace Talvitra.Database
{
    [Serializable]
    public class NoActiveConnectionToDBException : Exception
    {
        public NoActiveConnectionToDBException() { }

        public NoActiveConnectionToDBException(string message)
            : base(message) { }

        public NoActiveConnectionToDBException(string message, Exception inner)
            : base(message, inner) { }

        protected NoActiveConnectionToDBException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
