/*
 * Tests an object against the IMergableToken interface with as; any object implementing it is
 * returned as that interface, while anything else or null gives null.
 */
using IxdaRex.WPF.Helpers;
using System.Windows;
using System.Windows.Automation;

namespace IxdaRex
{
    internal sealed class ContextFactorySymbolDictionary
    {
        internal static ActiproSoftware.Text.Lexing.IMergableToken PublishGroup(object colorInstance)
        {
            return colorInstance as ActiproSoftware.Text.Lexing.IMergableToken;
        }
    }
}
