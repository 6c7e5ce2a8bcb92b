using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// A method delegate that can be used to notify subscribers of a MagHub-connected Magneto instance
    /// reporting that it has just connected to the MagHub API server.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="IMagnetoConnectionChangedArgs"/></param>
    public delegate void DockingPaneType(IMagnetoConnectionChangedArgs args);
}
