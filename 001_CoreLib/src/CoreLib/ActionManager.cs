/*
 * Declares a shared static string array, null until something assigns it.
 */
namespace CoreLib 
{ 
    internal sealed class ActionManager
    {
        internal static string[] colorInstance; 
    } 
}
