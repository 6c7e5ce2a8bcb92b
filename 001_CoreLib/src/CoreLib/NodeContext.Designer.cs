using System.Net.NetworkInformation;

namespace CoreLib
{
    public enum NodeContext
    {
        colorInstance = 0,
        nextAddress = 1
    }
}
