/*
 * Returns the RuntimeTypeHandle of NTAccount, which typeof fixes at compile time.
 */
using System;
using System.Security.Principal;


namespace IxdaRex;


internal sealed class LineManager
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(NTAccount).TypeHandle;
	}
}
