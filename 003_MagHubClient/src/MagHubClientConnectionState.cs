using System.ComponentModel.DataAnnotations;

namespace MagHubClient
{
    /// <summary>
    /// The state of a hub client's connection. The default (0) means not connected.
    /// </summary>
    public enum MagHubClientConnectionState
    {
        [Display(Name = "Not connected")]
        NotConnected = 0,
        [Display(Name = "Attempting connection")]
        AttemptingConnection,
        [Display(Name = "Connecting")]
        Connecting,
        [Display(Name = "Connected")]
        Connected,
    }
}
