namespace IxdaRex
{
    /// <summary>
    /// Stand-in for the program's hidden resource tables, whose data is absent: it holds no text and
    /// decodes nothing; each entry reads as a placeholder made from its table and number alone, and
    /// the image table holds no graph.
    /// </summary>
    internal static class Resx
    {
        internal static readonly Table Object = new Table(nameof(Object));
        internal static readonly Table Engine = new Table(nameof(Engine));

        internal static class Image
        {
            internal static ServerToken ForegroundGraph => null;
        }

        internal sealed class Table
        {
            private readonly string name;

            internal Table(string name)
            {
                this.name = name;
            }

            internal string this[int id] => "Resx." + name + "#" + id;
        }
    }
}
