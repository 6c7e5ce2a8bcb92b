using IxdaRex.WPF.Networking.Phone.Client;
using IxdaRex.WPF.Win32;
using Seldevel.Controller.Editor;
using Seldevel.Controller.Model;
using System;
using System.Windows;

namespace IxdaRex
{
    internal sealed class EmulatorContext
    {
        /// <summary>
        /// Exact type match; a derived type compares unequal, two nulls compare equal.
        /// </summary>
        internal static bool PublishGroup(Type colorInstance, Type nextAddress) {
            return colorInstance == nextAddress;
        }
    }
}
