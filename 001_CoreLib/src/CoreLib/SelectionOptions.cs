namespace CoreLib
{
    using System;
    using System.Net.Sockets;

    /// <summary>
    /// Exception that can carry the socket error that caused it as its inner exception.
    /// </summary>
    public class SelectionOptions : Exception
    {
        public SelectionOptions(string msg) : base(msg)
        { }

        public SelectionOptions(string msg, SocketException ex) : base(msg, ex)
        { }
    }
}
