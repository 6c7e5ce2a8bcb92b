namespace Seldevel.Persistence
{
    /// <summary>
    /// Exposed to the hub remoting layer; keep the parameterless constructor so it can be
    /// constructed there.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Hub)]
    public class SessionPersistenceUpdateArgs: ISessionPersistenceUpdateArgs
    {
        public SessionPersistenceUpdateArgs()
        {
        }

        public string SessionID { get; set; }

        public SessionPersistenceUpdateType UpdateType { get; set; }
    }
}
