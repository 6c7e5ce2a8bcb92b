/*
 * Normal is 0 and both special choices are negative.
 */
namespace IxdaRex.WPF
{
    public enum NotifyVersionMethod
    {
        Normal = 0,
        NextVersion = -1,
        Never = -2,
    }
}
