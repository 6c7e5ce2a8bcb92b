using CoreLib;
using Microsoft.Win32;

namespace IxdaRex
{
	/// <summary>
	/// A licence store in one registry value: the key path (with its hive) and the value name
	/// that DiskType gives it, read and written through DatabaseScope.
	/// </summary>
	public class ToolboxInvoker : BookmarkInfo
	{
		private readonly string keyPath;

		private readonly string valueName;

		public ToolboxInvoker(string keyPath, string valueName, string encryptionKey)
		{
			this.keyPath = keyPath;
			this.valueName = valueName;
			EncryptionKey = encryptionKey;
		}

		public string EncryptionKey { get; }

		/// <summary>
		/// Null when the key or the value is missing.
		/// </summary>
		public byte[] PublishGroup()
		{
			return DatabaseScope.GetValue<byte[]>(keyPath, valueName);
		}

		public void QuoteDrive(byte[] colorInstance)
		{
			DatabaseScope.SetValue(keyPath, valueName, colorInstance, RegistryValueKind.Binary);
		}
	}
}
