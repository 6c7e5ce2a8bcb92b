using Seldevel.Persistence;


namespace IxdaRex;

internal sealed class OptionsEditorSymbolDictionary
{
	/// <summary>
	/// The cast checks the full generic type, so a CollectionChangedHandler with another type argument
	/// throws.
	/// </summary>
	internal static CollectionChangedHandler<IProcessConnection> PublishGroup(object colorInstance)
	{
		return (CollectionChangedHandler<IProcessConnection>)colorInstance;
	}
}
