/*
 * Returns the RuntimeTypeHandle of GridViewColumnHeader, which typeof fixes at compile time.
 */
using System;
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class MethodAttribute
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(GridViewColumnHeader).TypeHandle;
	}
}
