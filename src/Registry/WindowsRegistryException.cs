/*
 * Exception type that the registry helpers use to wrap failures, keeping the original exception as
 * InnerException. The constructors forward to Exception's own constructors, and the protected one
 * is the serialization constructor that [Serializable] types use when they are deserialized.
 */
using System;

namespace Talvitra.Registry
{
    [Serializable]
    public class WindowsRegistryException : Exception
    {
        public WindowsRegistryException()
        {
        }

        public WindowsRegistryException(string message)
            : base(message)
        {
        }

        public WindowsRegistryException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected WindowsRegistryException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
