/*
 * Joins two strings with +, where a null operand acts as empty.
 */
namespace WebInterface
{
    internal sealed class ConditionTokenSymbolDictionary
    {
        internal static string PublishGroup(string first, string second)
        {
            return first + second;
        }
    }
}
