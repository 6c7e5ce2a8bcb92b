namespace CoreLib
{
    internal sealed class ClientDesigner
    {
        internal static ToolboxDesigner colorInstance;
    }
}
