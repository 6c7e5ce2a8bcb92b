/*
 * Returns the RuntimeTypeHandle of AlertScriptedPage, which typeof fixes at compile time.
 */
using System;
using IxdaRex.WPF;


namespace IxdaRex;

internal sealed class MenuContext
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(AlertScriptedPage).TypeHandle;
	}
}
