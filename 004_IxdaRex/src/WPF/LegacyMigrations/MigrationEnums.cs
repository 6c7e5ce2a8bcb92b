/*
 * Note kinds and option areas for legacy migration.
 */
namespace IxdaRex.WPF.LegacyMigrations
{
    public enum MigrationNoteType
    {
        /// <summary>
        /// Info is 0, so it is the default.
        /// </summary>
        Info = 0,
        Warning = 1,
    }

    public enum MigrationOption
    {
        Generic = 0,
        Email = 1,
        WebServer = 2,
        General = 3,
        NamedConfigs = 4,
        Alerts = 5,
        TargetHistory = 6,
        Workspace = 7,
    }
}
