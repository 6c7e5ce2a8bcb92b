using System.IO;


namespace IxdaRex;

internal sealed class ToolboxScopeSymbolDictionary
{
	/// <summary>
	/// No stream: a decode that neither decrypts nor inflates returns the rest of its input.
	/// </summary>
	internal static readonly MemoryStream colorInstance = null;
}
