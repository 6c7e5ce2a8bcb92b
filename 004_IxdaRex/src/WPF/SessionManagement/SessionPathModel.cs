namespace IxdaRex.WPF.SessionManagement
{
    /// <summary>
    /// The message that asks to open saved sessions.
    /// </summary>
    public class SessionPathModel
    {
        public string[] SessionIDs { get; set; }
    }
}
