namespace CoreLib
{
    /// <summary>
    /// The type of QueueResolver's two public slots bbh and bbi, which nothing reads or writes.
    /// </summary>
    public class DialogQueue
    {
    }
}
