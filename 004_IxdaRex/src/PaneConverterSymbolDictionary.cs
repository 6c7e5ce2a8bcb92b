/*
 * Casts the object to Action<ICollector, IHost>; an incompatible object throws
 * InvalidCastException, while null passes through unchanged.
 */
using System;
using Seldevel.Controller;
using Seldevel.Model;


namespace IxdaRex;

internal sealed class PaneConverterSymbolDictionary
{
	internal static Action<ICollector, IHost> PublishGroup(object colorInstance)
	{
		return (Action<ICollector, IHost>)colorInstance;
	}
}
