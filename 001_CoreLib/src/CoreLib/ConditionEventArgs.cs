namespace CoreLib
{
    /// <summary>
    /// A delegate used to notify event handlers that a file path of a file specified by the user in the view has just been accepted.
    /// </summary>
    /// <param name="filePath">The file path </param>
    public delegate void ConditionEventArgs(string filePath);
}
