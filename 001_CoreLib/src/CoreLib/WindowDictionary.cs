namespace CoreLib
{
    /// <summary>
    /// One TimeGraph element of a legacy workspace target or summary: the host whose time graph
    /// was visible.
    /// </summary>
    public class WindowDictionary
    {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int HostID { get; set; }
    }
}
