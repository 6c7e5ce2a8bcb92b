namespace IxdaRex.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The open dialog's filter for saved traces.
        /// </summary>
        internal static string UI_TRACESET_FILTER => "*.pp2|*.pp2";
    }
}
