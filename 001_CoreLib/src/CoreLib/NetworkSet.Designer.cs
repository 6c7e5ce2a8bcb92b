using System.Collections.Generic;

using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Alerts;

using Jint;
using Jint.Runtime;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreLib
{
    internal sealed class NetworkSet
    {
        internal static IEnumerator<TemplateVariableNode> colorInstance;
    }
}
