/*
 * Resolves where a Windows Installer product is installed, starting from an upgrade code.
 * QuoteDrive packs the upgrade code by reversing character groups. It looks the packed code up
 * under a registry path, checking the 64-bit view and then the 32-bit view, and unpacks the first
 * value name back into a product code. PublishGroup then asks the Windows Installer COM object for
 * that product's location. When the location is not rooted, it builds a path from an environment
 * variable and a file name instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace IxdaRex;

internal static class AssistantLayout
{
	private const string UpgradeCodesKeyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes";

	private static readonly int[] groupLengths;

	public static string PublishGroup(string upgradeCode)
	{
		Guid? guid = QuoteDrive(upgradeCode);
		if (guid.HasValue)
		{
			// The string overload returns null when no product code is found. The Guid overload
			// below returns an empty string for a null code.
			return PublishGroup(guid, ControlOptions.colorInstance);
		}
		return null;
	}

	public static string PublishGroup(Guid? productCode, string fileName = null)
	{
		if (!productCode.HasValue)
		{
			return string.Empty;
		}
		try
		{
			WindowsInstaller.Installer installer = ConnectionTreeSymbolDictionary.PublishGroup(Activator.CreateInstance(Type.GetTypeFromProgID(MemoryConverter.PublishGroup(39921))));
			if (installer == null)
			{
				return string.Empty;
			}
			string location = installer[StoreCollection.PublishGroup(MemoryConverter.PublishGroup(39974), productCode.ToString().ToUpperInvariant(), MemoryConverter.PublishGroup(39977)), MemoryConverter.PublishGroup(39980)];
			string result = string.Empty;
			// A rooted location is returned unchanged. A relative or empty one is replaced by a
			// file under an environment-variable directory, but only when a file name is given;
			// otherwise the raw location is returned.
			if (!Path.IsPathRooted(location) && fileName != null)
			{
				result = Path.Combine(Environment.GetEnvironmentVariable(MemoryConverter.PublishGroup(40011)), fileName);
			}
			else
			{
				result = location;
			}
			return result;
		}
		catch (Exception)
		{
		}
		return string.Empty;
	}

	public static Guid? QuoteDrive(string upgradeCode)
	{
		Guid? result = default(Guid?);
		// Guid.Parse throws FormatException for a malformed upgrade code, and nothing here catches
		// it.
		string packedUpgradeCode = PackGuid(Guid.Parse(upgradeCode)).ToUpperInvariant();
		string path = Path.Combine(MemoryConverter.PublishGroup(40046), packedUpgradeCode);
		RegistryView[] views = new RegistryView[2];
		views[0] = RegistryView.Registry64;
		views[1] = RegistryView.Registry32;
		// The first view whose key has any value name wins, so a match in the 64-bit view hides
		// the 32-bit one.
		foreach (RegistryView view in views)
		{
			using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
			using RegistryKey upgradeCodeKey = ((baseKey == null) ? null : baseKey.OpenSubKey(path));
			string packedProductCode = upgradeCodeKey?.GetValueNames().FirstOrDefault();
			if (packedProductCode != null)
			{
				return ParsePackedGuid(packedProductCode);
			}
		}
		// Here result is still null, and it is passed by reference, so this call decides what is
		// returned.
		XmlFileProviderSymbolDictionary.PublishGroup(ref result);
		return result;
	}

	private static Guid ParsePackedGuid(string packedGuid)
	{
		// A packed GUID has no separators, so anything other than exactly 32 characters is
		// rejected.
		if (packedGuid == null || packedGuid.Length != 32)
		{
			throw new FormatException(MemoryConverter.PublishGroup(40176));
		}
		packedGuid = ReverseGroups(packedGuid, groupLengths);
		return Guid.Parse(packedGuid);
	}

	private static string PackGuid(Guid guid)
	{
		return ReverseGroups(guid, groupLengths);
	}

	private static string ReverseGroups(object value, params int[] lengths)
	{
		string text = value.ToString().Replace(MemoryConverter.PublishGroup(9312), "");
		StringBuilder stringBuilder = new StringBuilder();
		int position = 0;
		int[] groups = lengths;
		int index = 0;
		while (index < (int)ContextSetSymbolDictionary.PublishGroup(groups))
		{
			int length = groups[index];
			// Each group is reversed in place, so the lengths {2,3} turn "abcde" into "baedc".
			stringBuilder.Append(text.Substring(position, length).Reverse().ToArray());
			position += length;
			index++;
		}
		return stringBuilder.ToString();
	}
}
