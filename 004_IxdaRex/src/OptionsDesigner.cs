/*
 * Concatenates two strings, treating null as empty, so null + "a" gives "a".
 */
namespace IxdaRex;

internal sealed class OptionsDesigner
{
	internal static string PublishGroup(string colorInstance, string nextAddress) => colorInstance + nextAddress;
}
