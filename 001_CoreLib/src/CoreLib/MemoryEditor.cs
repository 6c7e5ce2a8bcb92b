namespace CoreLib
{
    /// <summary>
    /// Represents a method delegate that can be used to notify subscribers that the
    /// host defined by the sample set has just been classified.
    /// </summary>
    /// <param name="sampleSet">The classified sample set.</param>
    /// <param name="createdNewRoute">True if STAT is was created as a result of the classification, false otherwise.</param>
    public delegate void MemoryEditor(ProcessEditor sampleSet, bool createdNewRoute);
}
