/*
 * Casts an object to a byte array; null passes through, and other types throw.
 */
namespace CoreLib
{
  sealed class DriveProvider
  {
    internal static byte[] PublishGroup(object colorInstance) => (byte[])colorInstance;
  }
}
