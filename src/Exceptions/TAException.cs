using System;
using System.Text;

namespace Talvitra.Exceptions
{
    [Serializable]
    public class TAException : Exception
    {
        public TAException() { }

        public TAException(string message)
            : base(message) { }

        public TAException(string message, Exception inner)
            : base(message, inner) { }

        protected TAException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// The type and message of the exception and of each inner exception, one line each,
        /// outermost first.
        /// </summary>
        public static string GetDetailedMessage(Exception exp)
        {
            var sb = new StringBuilder();
            for (var e = exp; e != null; e = e.InnerException)
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
            return sb.ToString();
        }
    }
}
