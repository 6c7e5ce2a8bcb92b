/*
 * Allocates a Type array of the given length; every slot starts null.
 */
using IxdaRex.WPF;
using System;
using System.Windows.Controls;

namespace IxdaRex
{
    internal sealed class FormConverter
    {
        internal static Type[] PublishGroup(int colorInstance) {
            return new Type[colorInstance];
        }
    }
}
