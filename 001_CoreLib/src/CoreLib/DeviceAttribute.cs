using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// A delegate for responding to license updates.
    /// </summary>
    /// <param name="license">The new license.</param>
    public delegate void DeviceAttribute(ILicense license);
}
