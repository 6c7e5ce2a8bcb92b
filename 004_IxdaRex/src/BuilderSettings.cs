using Seldevel.Controller;

namespace IxdaRex
{
    /// <summary>
    /// The licence window shown when the trial has ended; its page text is a hidden entry, so it
    /// shows a placeholder named after it.
    /// </summary>
    public class BuilderSettings : RegistryEventArgs
    {
        public BuilderSettings(ServerConnection connection)
            : base(connection, nameof(BuilderSettings))
        {
        }
    }
}
