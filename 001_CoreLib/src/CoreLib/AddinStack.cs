using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// A delegate used to notify event handlers of a Magneto Sentinel instance's online status switching between active and inactive,
    /// perhaps unexpectedly/ungracefully (meaning the dynamic DNS mode was set to <see cref="DynamicDnsMode.DoNotDisable"/>).
    /// </summary>
    /// <param name="args">An implementation of the <see cref="IMagnetoSentinelOnlineStatusChangedArgs"/> interface.</param>
    public delegate void AddinStack(IMagnetoSentinelOnlineStatusChangedArgs args);
}
