/*
 * Supplies a fixed set of shared strings, each fetched from ViewTree.PublishGroup by its own
 * integer key and then held unchanged, so every reader of a field sees the same value for the life
 * of the process.
 */
namespace CoreLib
{
    /// <summary>
    /// With field initializers and no static constructor, all twelve lookups run together in
    /// declaration order at or before first use of any field; if one lookup throws, the class fails
    /// to initialize and every field becomes unreadable.
    /// </summary>
    public static class ConfigEventArgs
    {
        public static readonly string colorInstance =
            ViewTree.PublishGroup(77147);
        
        public static readonly string nextAddress =
            ViewTree.PublishGroup(77202);

        public static readonly string rootNode =
            ViewTree.PublishGroup(77283);
        
        public static readonly string nameAvailable =
            ViewTree.PublishGroup(77348);

        public static readonly string queryHandle =
            ViewTree.PublishGroup(77421);
        
        public static readonly string versionHeader =
            ViewTree.PublishGroup(77567);
        
        public static readonly string lastNode =
            ViewTree.PublishGroup(77703);
        
        public static readonly string previousFont =
            ViewTree.PublishGroup(77768);
        
        public static readonly string namesCount =
            ViewTree.PublishGroup(77849);
        
        public static readonly string userDataCollection =
            ViewTree.PublishGroup(77932);
        
        public static readonly string keywordsDisposed =
            ViewTree.PublishGroup(78011);
        
        public static readonly string previousQuery =
            ViewTree.PublishGroup(78096);
    }
}
