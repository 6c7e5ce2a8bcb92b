namespace Seldevel.Common;


/// <summary>
/// Configuration that the CloudConnect agent uses when initiating a conneciton to the backing
/// CloudConnect service.
/// </summary>
public class CloudConnectAgentConfig
{
    /// <summary>
    /// ID of the machine hosting the agent
    /// </summary>
    public string MachineID { get; set; }
    /// <summary>
    /// Name of the application that the agent should appear to the user to users
    /// </summary>
    public string AgentName { get; set; }
    /// <summary>
    /// The random link ID generated for the app. This is used to identify a relationship between
    /// the agent and the WebConnectAgent that will be loading allowing the agent to pre-configure
    /// the current logged in user to the app that is launching.
    /// </summary>
    public string ConfigLinkID { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CloudConnectAgentConfig"/> class.
    /// </summary>
    public CloudConnectAgentConfig()
    {
    }
}
