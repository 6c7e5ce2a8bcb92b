/*
 * Interface pairing a byte-array getter and setter with a read-only EncryptionKey string.
 */
namespace CoreLib
{
    public interface BookmarkInfo
    {
        byte[] PublishGroup();
        void QuoteDrive(byte[] colorInstance);
        string EncryptionKey { get; }
    }
}
