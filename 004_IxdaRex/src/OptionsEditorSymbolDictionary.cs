using Seldevel.Persistence;


namespace IxdaRex;

internal sealed class OptionsEditorSymbolDictionary
{
	/// <summary>
	/// The cast checks the full generic type, so a ProjectDictionary with another type argument
	/// throws.
	/// </summary>
	internal static ProjectDictionary<ReferenceSite> PublishGroup(object colorInstance)
	{
		return (ProjectDictionary<ReferenceSite>)colorInstance;
	}
}
