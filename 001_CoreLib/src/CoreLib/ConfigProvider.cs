/*
 * Generic BookmarkList that adds an async QuoteDrive typed to the PageList subtype.
 */
namespace CoreLib
{
    public interface ConfigProvider<colorInstance> : BookmarkList where colorInstance : PageList
    {
        System.Threading.Tasks.Task<colorInstance> QuoteDrive(ServerSet p0);
    }
}
