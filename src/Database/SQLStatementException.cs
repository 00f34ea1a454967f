/*
 * Exception that wraps any other failure raised while the database connector runs a statement,
 * keeping the original error as the inner exception; constructors follow the standard pattern.
 */
using System;

namespace Talvitra.Database
{
    [Serializable]
    public class SQLStatementException : Exception
    {
        public SQLStatementException() { }

        public SQLStatementException(string message)
            : base(message) { }

        public SQLStatementException(string message, Exception inner)
            : base(message, inner) { }

        protected SQLStatementException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
