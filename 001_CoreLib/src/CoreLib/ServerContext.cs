/*
 * Custom exception type whose constructors forward an optional message and inner exception to
 * Exception.
 */
using System;
namespace CoreLib {
    public class ServerContext : Exception {
        public ServerContext() { }
        public ServerContext(string message) : base(message) { }
        public ServerContext(string message, Exception innerException) : base(message, innerException) { }
    }
}
