
/*
 * Resets a BitmapManager variable passed by ref to its default value, overwriting whatever the
 * caller held there.
 */
using System.Security.Cryptography;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class SolutionScope
    {
        internal static void PublishGroup(ref BitmapManager colorInstance)
        {
            colorInstance = default(BitmapManager);
        }
    }
}
