namespace Seldevel.ViewModel
{
    /// <summary>
    /// Display state of one column: position, width, definition name and visibility.
    /// </summary>
    public class ColumnDisplayState
    {
        public ColumnDisplayState()
        {
        }

        public int Index { get; set; }
        public double Width { get; set; }

        public string ColDefName { get; set; }
        public bool Hidden { get; set; }
    }
}
