namespace IxdaRex
{
    /// <summary>
    /// The message that a summary was renamed.
    /// </summary>
    public class QueueSettings
    {
        public string SummaryId { get; set; }
        public string NewName { get; set; }
    }
}
