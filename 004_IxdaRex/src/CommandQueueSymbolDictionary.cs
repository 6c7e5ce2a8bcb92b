/*
 * Casts an object to SelectControlHtmlElement with as, yielding null when the argument is null or
 * of another type.
 */
using IxdaRex.WPF;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class CommandQueueSymbolDictionary
    {
        internal static Seldevel.ScriptedDOMPage.SelectControlHtmlElement PublishGroup(object colorInstance) {
            return colorInstance as Seldevel.ScriptedDOMPage.SelectControlHtmlElement;
        }
    }
}
