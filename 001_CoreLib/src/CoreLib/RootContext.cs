namespace CoreLib
{
    /// <summary>
    /// The alert parts' lookups: the server objects behind the collector and alert system they
    /// are given, and Lookup(int), which stands in for their hidden string table, whose data is
    /// absent: it holds no text and decodes nothing; each entry reads as a placeholder made from
    /// its number alone.
    /// </summary>
    public static partial class RootContext
    {
        public static string Lookup(int id)
        {
            return "RootContext#" + id;
        }

        public static BitmapProvider Lookup(Seldevel.Controller.ICollector collector) => (BitmapProvider)collector;

        public static Seldevel.Alerts.AlertSystem Lookup(Seldevel.Alerts.IAlertSystem alertSystem) => (Seldevel.Alerts.AlertSystem)alertSystem;
    }
}
