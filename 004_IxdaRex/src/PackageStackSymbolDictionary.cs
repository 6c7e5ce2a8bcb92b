/*
 * Converts the token with Json.NET's int? operator, so a null token or JSON null gives null.
 */
using Newtonsoft.Json.Linq;


namespace IxdaRex;

internal sealed class PackageStackSymbolDictionary
{
	internal static int? PublishGroup(JToken colorInstance)
	{
		return (int?)colorInstance;
	}
}
