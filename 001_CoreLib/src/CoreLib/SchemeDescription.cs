/*
 * Holds one static Process and one static SharpZipLib ZipFile; both types are disposable, and both
 * slots start null.
 */
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace CoreLib;

internal sealed class ToolbarDictionary
{
    internal static Process colorInstance;
}

internal sealed class ToolbarFactory
{
    internal static ZipFile colorInstance;
}
