/*
 * Holds one non-generic IList in a static slot, starting null.
 */
using System.Collections;
using MetaUI;

namespace CoreLib;

internal sealed class XmlFileDesigner
{
    internal static IList colorInstance;
}
