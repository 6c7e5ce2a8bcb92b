/*
 * Read-only contract pairing an identifier string with a display name.
 */
using System.ComponentModel;

namespace CoreLib
{
    public interface MenuSerializer
    {
        string ID { get; }
        string DisplayName { get; }
    }
}
