/*
 * Async interface: one call takes a string dictionary and one takes a string and a flag, each
 * yielding a string; NavigateControl returns a bare Task.
 */
using System.Threading.Tasks;

namespace CoreLib
{
    public interface DriveType
    {
        Task<string> PublishGroup(System.Collections.Generic.Dictionary<string, string> colorInstance);
        Task<string> QuoteDrive(string colorInstance, bool nextAddress);
        Task NavigateControl(string colorInstance);
    }
}
