/*
 * Allocates a char array of the given length, every element '\0'; for example 3 gives three null
 * characters, and a negative length throws.
 */
using Jint;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.CodeDom.Compiler;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class TemplateFactory
    {
        internal static char[] PublishGroup(int colorInstance)
        {
            return new char[colorInstance];
        }
    }
}
