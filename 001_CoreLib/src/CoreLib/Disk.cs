namespace CoreLib
{
  sealed class Disk
  {
    /// <summary>
    /// Relies on a conversion between ScriptedHostStatDef and HostStatDefSurrogate.
    /// </summary>
    internal static HostStatDefSurrogate PublishGroup(ScriptedHostStatDef colorInstance) => (HostStatDefSurrogate)colorInstance;
  }
}
