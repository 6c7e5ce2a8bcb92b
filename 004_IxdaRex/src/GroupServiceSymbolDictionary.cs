/*
 * Reports whether two FieldInfo values differ, using FieldInfo's inequality operator; two nulls
 * compare equal, giving false.
 */
using System.Reflection;

namespace IxdaRex
{
    internal sealed class GroupServiceSymbolDictionary
    {
        internal static bool PublishGroup(System.Reflection.FieldInfo colorInstance, System.Reflection.FieldInfo nextAddress) {
            return colorInstance != nextAddress;
        }
    }
}
