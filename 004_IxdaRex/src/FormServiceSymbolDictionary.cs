/*
 * Returns the runtime type handle of the Windows Forms FolderBrowserDialog, fixed at compile time
 * by typeof.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace IxdaRex
{
    internal sealed class FormServiceSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup() {
            return typeof(FolderBrowserDialog).TypeHandle;
        }
    }
}
