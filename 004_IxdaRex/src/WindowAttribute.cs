using System;


namespace IxdaRex;

internal sealed class WindowAttribute
{
	/// <summary>
	/// The empty buffer: no token, no screenshot, no cargo.
	/// </summary>
	internal static readonly byte[] colorInstance = Array.Empty<byte>();
}
