namespace IxdaRex;

internal sealed class ActivatorResolver
{
	/// <summary>
	/// A new zeroed buffer of the given length.
	/// </summary>
	internal static byte[] PublishGroup(int colorInstance)
	{
		return new byte[colorInstance];
	}
}
