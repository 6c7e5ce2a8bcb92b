/*
 * Returns the RuntimeTypeHandle of bool, which is System.Boolean, obtained through typeof.
 */
using System;


namespace IxdaRex;

internal sealed class PcitureResolver
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(bool).TypeHandle;
	}
}
