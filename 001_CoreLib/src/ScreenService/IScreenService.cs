/*
 * Contract that answers page and action requests with an IScreenResponse and returns named
 * resources as bytes or as text.
 */
namespace ScreenService
{
    public interface IScreenService
    {
        IScreenResponse GetPage(IScreenRequest request);
        IScreenResponse DoAction(IScreenRequest request);
        byte[] GetBinaryResource(string resourceName);
        string GetStringResource(string resourceName);
    }
}
