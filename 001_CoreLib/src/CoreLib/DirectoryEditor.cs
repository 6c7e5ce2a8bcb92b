namespace CoreLib
{
    /// <summary>
    /// A delegate that can be used to notify others to update the status in the view.
    /// </summary>
    public delegate void DirectoryEditor();
}
