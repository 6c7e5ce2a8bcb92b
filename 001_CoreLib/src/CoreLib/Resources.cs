namespace CoreLib
{
    /// <summary>
    /// Stand-in for the program's hidden UI resource table (entries such as UI_ERROR_1010), whose
    /// data is absent: it holds no text; each entry reads as a placeholder made from its name.
    /// </summary>
    internal static class Resources
    {
        internal static string UI_ERROR_244 => "Resources#" + nameof(UI_ERROR_244);
        internal static string UI_ERROR_778 => "Resources#" + nameof(UI_ERROR_778);
        internal static string UI_ERROR_1010 => "Resources#" + nameof(UI_ERROR_1010);
        internal static string UI_ERROR_9741 => "Resources#" + nameof(UI_ERROR_9741);
        internal static string UI_LABEL_286 => "Resources#" + nameof(UI_LABEL_286);
    }
}
