using System.IO;
using CoreLib;

namespace IxdaRex
{
	/// <summary>
	/// A licence store in one file, which DiskType found on disk.
	/// </summary>
	public class EditorHelper : BookmarkInfo
	{
		private readonly string path;

		public EditorHelper(string path, string encryptionKey)
		{
			this.path = path;
			EncryptionKey = encryptionKey;
		}

		public string EncryptionKey { get; }

		public byte[] PublishGroup()
		{
			return File.ReadAllBytes(path);
		}

		public void QuoteDrive(byte[] colorInstance)
		{
			File.WriteAllBytes(path, colorInstance);
		}
	}
}
