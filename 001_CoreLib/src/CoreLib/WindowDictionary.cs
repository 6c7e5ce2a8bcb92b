namespace CoreLib
{
    /// <summary>
    /// One TimeGraph element of a legacy workspace target (MethodTable.TimeGraphs).
    /// </summary>
    public class WindowDictionary
    {
    }
}
