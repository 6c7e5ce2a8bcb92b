using Seldevel.Settings;

namespace IxdaRex
{
    /// <summary>
    /// A configuration as the trace and summary windows list it for choosing: its ID, shown by its
    /// name.
    /// </summary>
    public class ToolbarInfo
    {
        public ToolbarInfo(IBaseConfiguration configuration)
        {
            ID = configuration.ID;
            Name = configuration.Name;
        }

        public string ID { get; }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
