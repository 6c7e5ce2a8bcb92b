/*
 * Defines an exception that carries a message and, optionally, the underlying exception that
 * caused it.
 */
namespace CoreLib
{
    public class XmlFileEventArgs : System.Exception
    {
        public XmlFileEventArgs(string message) : base(message)
        { }

        public XmlFileEventArgs(string message, System.Exception innerException) : base(message, innerException)
        { }
    }
}
