/*
 * Returns the RuntimeTypeHandle of SettingsCommands, taken at compile time with typeof, so the
 * call neither creates an instance nor looks the type up by its name at run time.
 */
using System;
using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Drawing.Imaging;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Forms;
using Path = System.IO.Path;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using Drawing = System.Drawing;
using IxdaRex.WPF;

namespace IxdaRex
{
    internal sealed class ResourceLayoutSymbolDictionary
    {
        internal static RuntimeTypeHandle PublishGroup()
        {
            return typeof(SettingsCommands).TypeHandle;
        }
    }
}
