using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers of at least one new alert existing for the host.
    /// </summary>
    /// <param name="args">A concrete implementation of <see cref="IHostHasAlertChangedArgs"/>.</param>
    public delegate void MenuItemSerializer(IHostHasAlertChangedArgs args);
}
