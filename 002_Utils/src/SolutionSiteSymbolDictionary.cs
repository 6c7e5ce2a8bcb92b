/*
 * Allocates an array of count CSharpArgumentInfo slots for runtime-binder calls, all of them null.
 */
using Microsoft.CSharp.RuntimeBinder;

namespace Utils
{
    internal sealed class SolutionSiteSymbolDictionary
    {
        internal static CSharpArgumentInfo[] PublishGroup(int count)
        {
            return new CSharpArgumentInfo[count];
        }
    }
}
