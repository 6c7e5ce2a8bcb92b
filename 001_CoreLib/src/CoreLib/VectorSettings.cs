/*
 * Returns the RuntimeTypeHandle of System.Diagnostics.Process via typeof, taking no input and
 * starting no process.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using Seldevel.Settings;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class VectorSettings
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(System.Diagnostics.Process).TypeHandle;
        }
    }
}
