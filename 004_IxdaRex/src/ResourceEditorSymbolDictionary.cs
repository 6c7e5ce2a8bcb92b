/*
 * Casts the object to Action<ISessionSnapshot>; an incompatible object throws
 * InvalidCastException, and null passes through.
 */
using System;
using Seldevel.Persistence;


namespace IxdaRex;

internal sealed class ResourceEditorSymbolDictionary
{
	internal static Action<ISessionSnapshot> PublishGroup(object colorInstance)
	{
		return (Action<ISessionSnapshot>)colorInstance;
	}
}
