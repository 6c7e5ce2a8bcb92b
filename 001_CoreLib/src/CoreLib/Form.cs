namespace CoreLib
{
    internal sealed class Form
    {
        /// <summary>
        /// Direct cast of a combined or reduced delegate to ConditionManager; null stays null.
        /// </summary>
        internal static ConditionManager PublishGroup(System.Delegate colorInstance) => (ConditionManager)colorInstance;
    }
}
