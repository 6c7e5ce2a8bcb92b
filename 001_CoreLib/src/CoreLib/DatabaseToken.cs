using Seldevel.Controller;

namespace CoreLib
{
    /// <summary>
    /// Represents a delegate used to notify subscribers that the configuration has changed.
    /// </summary>
    /// <param name="args">A concrete implementation of the <see cref="IConfigurationChangedArgs"/> interface.</param>
    public delegate void DatabaseToken(IConfigurationChangedArgs args);
}
