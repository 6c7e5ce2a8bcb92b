namespace IxdaRex;

/// <summary>
/// Holds no data. Constructing it has no side effects.
/// </summary>
public class DriveEventArgs
{
    public DriveEventArgs()
    {
    }
}
