/*
 * Returns a DirectoryInfo array's length as nuint; an empty array gives 0.
 */
using System.IO;

namespace IxdaRex
{
    internal sealed class DockingPaneHelper
    {
        internal static nuint PublishGroup(System.IO.DirectoryInfo[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
