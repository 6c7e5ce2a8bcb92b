using System;

namespace CoreLib
{
    /// <summary>
    /// Raised when an exception occurs retrieving the password in a persisted settings file, or encrypting it.
    /// </summary>
    /// <param name="message">An exception message.</param>
    /// <param name="e">An unhandled exception thrown upon trying to retrieve the password,
    /// or <code>null</code> if the password was successfully retrieved.</param>
    public delegate void PathSettings(string message, Exception e);
}
