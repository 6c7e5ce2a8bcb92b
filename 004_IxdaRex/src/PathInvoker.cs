/*
 * Returns the RuntimeTypeHandle of the WPF ImageSource type, obtained through typeof.
 */
using System;
using System.Windows.Media;


namespace IxdaRex;

internal sealed class PathInvoker
{
	internal static RuntimeTypeHandle PublishGroup()
	{
		return typeof(ImageSource).TypeHandle;
	}
}
