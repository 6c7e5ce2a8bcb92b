/*
 * Interface whose single method asynchronously produces a PageList from a ServerSet.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    public interface BookmarkList
    {
        Task<PageList> PublishGroup(ServerSet colorInstance);
    }
}
