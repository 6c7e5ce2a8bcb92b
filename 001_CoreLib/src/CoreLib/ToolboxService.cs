/*
 * Returns the RuntimeTypeHandle of ConnectionSet via typeof, needing no argument and creating no
 * ConnectionSet instance.
 */
using System;
using System.IO.Compression;
using Seldevel.Persistence;
using Serialization = System.Runtime.Serialization;


namespace CoreLib
{
    internal sealed class ToolboxService
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(ConnectionSet).TypeHandle;
        }
    }
}
