using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers that a MagHub-connected Magneto instance reported a check-in.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="IMagnetoClientConnectionChangedArgs"/>.</param>
    public delegate void PluginSettings(IMagnetoClientConnectionChangedArgs args);
}
