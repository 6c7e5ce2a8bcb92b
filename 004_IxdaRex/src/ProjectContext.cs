/*
 * Casts the object to WrapPanel; a non-WrapPanel throws InvalidCastException, and null returns
 * null.
 */
using System.Windows.Controls;


namespace IxdaRex;

internal sealed class ProjectContext
{
	internal static WrapPanel PublishGroup(object colorInstance)
	{
		return (WrapPanel)colorInstance;
	}
}
