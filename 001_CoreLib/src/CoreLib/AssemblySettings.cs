namespace CoreLib
{
    /// <summary>
    /// A route record of a PP2 file: its hops' host indexes and the range of samples that took it.
    /// </summary>
    public class AssemblySettings
    {
        public int HopCount { get; set; }
        public int SampleStart { get; set; }
        public int SampleEnd { get; set; }
        public int[] HostIndexes { get; set; }
    }
}
