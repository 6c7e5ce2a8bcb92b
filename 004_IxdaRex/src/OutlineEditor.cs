/*
 * Returns the RuntimeTypeHandle of the WPF ICommand interface, obtained through typeof.
 */
using System;
using System.Windows.Input;


namespace IxdaRex;

internal sealed class OutlineEditor
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(ICommand).TypeHandle;
	}
}
