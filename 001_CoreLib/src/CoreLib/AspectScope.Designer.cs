using System.Collections.Generic;
using Seldevel.Alerts;
using Seldevel.Model;

namespace CoreLib
{
    internal sealed class AspectScope
    {
        internal static IEnumerable<SmtpAttachment> colorInstance;
    }
}
