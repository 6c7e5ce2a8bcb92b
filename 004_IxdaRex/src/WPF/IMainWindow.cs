/*
 * One window contract: opening the session browser.
 */
namespace IxdaRex.WPF
{
    public interface IMainWindow
    {
        void ShowSessionBrowser();
    }
}
