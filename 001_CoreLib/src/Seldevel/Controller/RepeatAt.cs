namespace Seldevel.Controller
{
    /// <summary>
    /// How a scheduled collector repeats. Only CollectorSettings' schedule constructor names it, and
    /// it does not store it, so no value is read anywhere.
    /// </summary>
    public enum RepeatAt
    {
    }
}
