/*
 * Interface producing bytes asynchronously from a string and an ILicense; rootNode defaults to -1.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace CoreLib
{
    public interface MenuItemResolver
    {
        Task<byte[]> PublishGroup(string colorInstance, ILicense nextAddress, int rootNode = -1);
    }
}
