/*
 * Converts a FileInfo array's length to nuint, e.g. two files give 2.
 */
namespace IxdaRex
{
    internal sealed class DeploymentQueue
    {
        internal static nuint PublishGroup(System.IO.FileInfo[] colorInstance) {
            return (nuint)colorInstance.Length;
        }
    }
}
