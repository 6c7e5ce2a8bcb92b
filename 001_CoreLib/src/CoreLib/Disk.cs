namespace CoreLib
{
  sealed class Disk
  {
    /// <summary>
    /// Relies on a conversion between ScriptedHostStatDef and ReferenceScope.
    /// </summary>
    internal static ReferenceScope PublishGroup(ScriptedHostStatDef colorInstance) => (ReferenceScope)colorInstance;
  }
}
