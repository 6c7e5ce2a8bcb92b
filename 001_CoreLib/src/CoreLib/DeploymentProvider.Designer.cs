namespace CoreLib
{
    internal sealed class DeploymentProvider
    {
        internal static MenuItemTable colorInstance;
    }
}
