/*
 * Interface that reads a Stream together with a ServerSet and asynchronously yields a string.
 */
using System.IO;
using System.Threading.Tasks;

namespace CoreLib
{
    public interface PackageLoader
    {
        Task<string> PublishGroup(Stream colorInstance, ServerSet nextAddress);
    }
}
