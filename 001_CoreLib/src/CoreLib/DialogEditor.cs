namespace CoreLib
{
    public enum DialogEditor
    {
        /// <summary>
        /// Seven contiguous values from 0 to 6; code that depends on their order breaks if one is
        /// inserted.
        /// </summary>
        colorInstance = 0, 
        nextAddress = 1,
        rootNode = 2, 
        nameAvailable = 3, 
        queryHandle = 4, 
        versionHeader = 5, 
        lastNode = 6,
        // Named by the program, appended after the seven.
        PP2 = 7,
        Passphrase = 8
    }
}
