namespace CoreLib
{
    /// <summary>
    /// Stands in for the program's English resource strings, whose data is absent: it holds no
    /// text; each entry reads as a placeholder made from its name alone.
    /// </summary>
    internal static class Info_en
    {
        internal static string Alert_SendTestEmail_SubjectMessage => "Info_en." + nameof(Alert_SendTestEmail_SubjectMessage);
        internal static string Alert_SendTestEmail_BodyMessage => "Info_en." + nameof(Alert_SendTestEmail_BodyMessage);
        internal static string General_AlertNameHostNameOutputAlertActionFor => "Info_en." + nameof(General_AlertNameHostNameOutputAlertActionFor);
        internal static string General_For => "Info_en." + nameof(General_For);
        internal static string General_CouldNotFind => "Info_en." + nameof(General_CouldNotFind);
        internal static string General_Registered => "Info_en." + nameof(General_Registered);
    }
}
