// Stand-in for the Windows Installer automation interface (the WindowsInstaller interop library,
// not served by any registry): the one member the program reads. It is a plain interface, so the
// installer object the program creates does not cast to it, and the program takes its path for a
// missing installer.
namespace WindowsInstaller
{
    public interface Installer
    {
        /// <summary>
        /// A property of an installed product.
        /// </summary>
        string this[string product, string attribute] { get; }
    }
}
