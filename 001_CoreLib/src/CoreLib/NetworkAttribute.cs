/*
 * Delegate notified with a single session ID string; it returns nothing.
 */
namespace CoreLib
{
    public delegate void NetworkAttribute(string sessionID);
}
