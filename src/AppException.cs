/*
 * Application-specific exception type, constructible with or without a message.
 */
using System;

namespace TorraTo.ROWebLogin
{
    public class AppException : Exception
    {
        public AppException() { }
        public AppException(string message) : base(message) { }
    }
}
