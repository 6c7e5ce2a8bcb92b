/*
 * Casts an object to RadioControlHtmlElement with as; an object of another type, or null, produces
 * a null result.
 */
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class ControlSerializerSymbolDictionary
    {
        internal static Seldevel.ScriptedDOMPage.RadioControlHtmlElement PublishGroup(object colorInstance)
        {
            return colorInstance as Seldevel.ScriptedDOMPage.RadioControlHtmlElement;
        }
    }
}
