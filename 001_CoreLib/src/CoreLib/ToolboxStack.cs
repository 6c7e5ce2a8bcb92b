/*
 * Returns the RuntimeTypeHandle of System.Net.IPAddress via typeof, with no input, no state and no
 * address created.
 */
using System.Net;
using Seldevel.ExceptionManagement;
using MessagePack;
using System;
using Microsoft.Data.Sqlite;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class ToolboxStack
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(IPAddress).TypeHandle;
        }
    }
}
