namespace CoreLib
{
  sealed class Disk
  {
    /// <summary>
    /// Relies on a conversion between DriveScope and ReferenceScope.
    /// </summary>
    internal static ReferenceScope PublishGroup(DriveScope colorInstance) => (ReferenceScope)colorInstance;
  }
}
