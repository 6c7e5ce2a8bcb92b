/*
 * Allocates an nint array of length colorInstance, all zero; a negative length throws
 * OverflowException.
 */
using System;
using Microsoft.Win32.SafeHandles;


namespace IxdaRex;

internal sealed class OutlineScope
{
	internal static nint[] PublishGroup(int colorInstance)
	{
		return new nint[colorInstance];
	}
}
