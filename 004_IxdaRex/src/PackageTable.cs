/*
 * Converts the token with Json.NET's string operator, so a null token or JSON null gives null.
 */
using Newtonsoft.Json.Linq;


namespace IxdaRex;

internal sealed class PackageTable
{
	internal static string PublishGroup(JToken colorInstance)
	{
		return (string)colorInstance;
	}
}
