/*
 * Stores a FunctionQueue's values in a registry subkey, reads them back, and builds a cached list
 * of BookmarkInfo sources. Writes go through ClearMenuItem, which tries the local-machine hive
 * first and falls back to the key it is given. Reads through QuoteDrive look in the given key's
 * subkey and switch to the local-machine subkey when the user LicenseKey is empty. The constructor
 * records in nextAddress whether the process lacks the Administrator and SystemOperator roles.
 * machineWriteWorks records whether the last machine-wide write succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using CoreLib;
using Microsoft.Win32;
using Utils;

namespace IxdaRex
{
	public partial class DiskType : ClientCollection
	{
		/// <summary>
		/// Holds the FindAssistant result of the last FunctionQueue built by
		/// QuoteDrive(RegistryKey).
		/// </summary>
		private FunctionQueue colorInstance;

		/// <summary>
		/// Cache for AllocateFile: null until the first get, which fills it once and returns the
		/// same list afterwards.
		/// </summary>
		private List<BookmarkInfo> licenseSources;

		private const int baseIndex = 1;

		public const string aay = "Software\\Zennonex Tools\\IxdaRex\\User";

		/// <summary>
		/// Set to true after a local-machine write in ClearMenuItem succeeds, and to false after
		/// one throws.
		/// </summary>
		private bool machineWriteWorks;

		/// <summary>
		/// False when the constructor finds either elevated role, true otherwise; ClearMenuItem
		/// sets it back to true as soon as it attempts a machine write.
		/// </summary>
		private bool nextAddress = true;

		public DiskType()
		{
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			if (principal.IsInRole(WindowsBuiltInRole.Administrator) || principal.IsInRole(WindowsBuiltInRole.SystemOperator))
			{
				nextAddress = false;
				return;
			}
			nextAddress = true;
		}

		/// <summary>
		/// Lazily yields candidate paths in folder order: for folder i (1 to 3) it builds a file
		/// name from the product code and i, joins it to the folder, and yields it when the
		/// EmulatorOptions check returns true. A null folder, or a check that throws, skips that
		/// folder.
		/// </summary>
		private IEnumerable<string> FindXmlFile()
		{
			string[] folders = new string[3] { DisableDatabase(), UncheckPane(), QuoteBookmark() };
			int index = 0;
			while (index < folders.Length)
			{
				string path = folders[index];
				string productCode = FileInvoker.ProductInfo.NavigateControl;
				// number is the 1-based folder position and also becomes the next index; e.g. the
				// second folder gets number 2, and the loop then moves to index 2.
				int number = index + 1;
				string fileName = Utils.BuilderEditorSymbolDictionary.PublishGroup(OptionsDesigner.PublishGroup(productCode, number.ToString()));
				if (path != null)
				{
					string candidate = Path.Combine(path, OptionsDesigner.PublishGroup(fileName, MemoryConverter.PublishGroup(54191)));
					bool exists = false;
					try
					{
						exists = EmulatorOptions.PublishGroup(candidate);
					}
					catch
					{
					}
					if (exists)
					{
						yield return candidate;
					}
				}
				index = number;
			}
		}

		/// <summary>
		/// Returns the machine-level environment variable named by the first key, else the one
		/// named by the second key, else null; an exception also gives null.
		/// </summary>
		private string DisableDatabase()
		{
			try
			{
				IDictionary environmentVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
				if (environmentVariables[MemoryConverter.PublishGroup(30607)] != null)
				{
					return environmentVariables[MemoryConverter.PublishGroup(30607)].ToString();
				}
				if (environmentVariables[MemoryConverter.PublishGroup(30616)] != null)
				{
					return environmentVariables[MemoryConverter.PublishGroup(30616)].ToString();
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Same lookup as DisableDatabase against user-level variables; its result is the second
		/// folder that FindXmlFile tries.
		/// </summary>
		private string UncheckPane()
		{
			try
			{
				IDictionary environmentVariables = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
				if (environmentVariables[MemoryConverter.PublishGroup(30607)] != null)
				{
					return environmentVariables[MemoryConverter.PublishGroup(30607)].ToString();
				}
				if (environmentVariables[MemoryConverter.PublishGroup(30616)] != null)
				{
					return environmentVariables[MemoryConverter.PublishGroup(30616)].ToString();
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Third folder: a fixed subfolder under local application data, or null if building the
		/// path throws.
		/// </summary>
		private string QuoteBookmark()
		{
			try
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), MemoryConverter.PublishGroup(3484));
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Combines the product code, the constant 1 and the given source number (1 to 4 in
		/// AllocateFile) into one string.
		/// </summary>
		private string UnregisterPlugin(int colorInstance)
		{
			return Utils.BuilderEditorSymbolDictionary.PublishGroup(StreamStackSymbolDictionary.PublishGroup(FileInvoker.ProductInfo.NavigateControl, (object)1, (object)colorInstance));
		}

		/// <summary>
		/// Full path of a file beside the executing assembly whose name places the reversed product
		/// code between two fixed parts; e.g. a code ABC yields a name built from CBA.
		/// </summary>
		private string FindAssistant()
		{
			string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			string reversedCode = Utils.BuilderEditorSymbolDictionary.PublishGroup(new string(FileInvoker.ProductInfo.NavigateControl.ToCharArray().Reverse().ToArray()));
			return Path.GetFullPath(Path.Combine(path, StoreCollection.PublishGroup(MemoryConverter.PublishGroup(30623), reversedCode, MemoryConverter.PublishGroup(30630))));
		}

		/// <summary>
		/// On first access, adds in this order: two ToolboxInvoker sources numbered 1 and 2, an
		/// EditorHelper numbered 3 for each file FindXmlFile yields, then one numbered 4 for the
		/// FindAssistant file if its check passes. Files added or removed on disk later are not
		/// seen.
		/// </summary>
		public IEnumerable<BookmarkInfo> AllocateFile
		{
			get
			{
				if (licenseSources == null)
				{
					licenseSources = new List<BookmarkInfo>();
					licenseSources.Add(new ToolboxInvoker(MemoryConverter.PublishGroup(30639), MemoryConverter.PublishGroup(8948), UnregisterPlugin(1)));
					licenseSources.Add(new ToolboxInvoker(MemoryConverter.PublishGroup(30750), MemoryConverter.PublishGroup(8948), UnregisterPlugin(2)));
					using (IEnumerator<string> enumerator = FindXmlFile().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							string current = enumerator.Current;
							licenseSources.Add(new EditorHelper(current, UnregisterPlugin(3)));
						}
					}
					// Errors while locating or checking the assembly-side file are swallowed,
					// leaving only the earlier sources.
					try
					{
						string text = FindAssistant();
						if (EmulatorOptions.PublishGroup(text))
						{
							licenseSources.Add(new EditorHelper(text, UnregisterPlugin(4)));
						}
					}
					catch
					{
					}
				}
				return licenseSources;
			}
		}

		/// <summary>
		/// Saves under the current-user key, passing true so each value is removed there once it
		/// has been written machine-wide; the key is disposed even if saving throws.
		/// </summary>
		public void PublishGroup(FunctionQueue colorInstance)
		{
			RegistryKey registryKey = DatabaseScope.OpenCurrentUser();
			try
			{
				PublishGroup(colorInstance, registryKey, true);
			}
			finally
			{
				registryKey?.Dispose();
			}
		}

		/// <summary>
		/// Writes the values that QuoteDrive(RegistryKey) reads into that key's subkey, through
		/// ClearMenuItem, so each goes machine-wide when that works. A value left empty is read
		/// back as absent.
		/// </summary>
		public void PublishGroup(FunctionQueue colorInstance, RegistryKey nextAddress, bool rootNode)
		{
			using (RegistryKey registryKey = nextAddress.CreateSubKey(MemoryConverter.PublishGroup(13526)))
			{
				ClearMenuItem(MemoryConverter.PublishGroup(30894), colorInstance.LicenseKey ?? string.Empty, registryKey, rootNode);
				// These two values are written only when NavigateControl is true;
				// QuoteDrive(RegistryKey) reads them back as a pair for DisableDatabase.
				ClearMenuItem(MemoryConverter.PublishGroup(30859), colorInstance.NavigateControl ? colorInstance.AllocateFile() : string.Empty, registryKey, rootNode);
				ClearMenuItem(MemoryConverter.PublishGroup(30868), colorInstance.NavigateControl ? colorInstance.FindXmlFile() : string.Empty, registryKey, rootNode);
				ClearMenuItem(MemoryConverter.PublishGroup(30877), colorInstance.Username ?? string.Empty, registryKey, rootNode);
				ClearMenuItem(MemoryConverter.PublishGroup(30927), colorInstance.QuoteBookmark(), registryKey, rootNode);
			}
		}

		public FunctionQueue QuoteDrive()
		{
			RegistryKey registryKey = DatabaseScope.OpenCurrentUser();
			try
			{
				return QuoteDrive(registryKey);
			}
			finally
			{
				registryKey?.Dispose();
			}
		}

		/// <summary>
		/// Builds a new FunctionQueue from the given key's subkey, falling back to the same subkey
		/// under the local-machine hive.
		/// </summary>
		public FunctionQueue QuoteDrive(RegistryKey colorInstance)
		{
			FunctionQueue functionQueue = new FunctionQueue();
			RegistryKey registryKey = colorInstance.OpenSubKey(MemoryConverter.PublishGroup(13526));
			RegistryKey machineKey = DatabaseScope.OpenLocalMachine(MemoryConverter.PublishGroup(13526));
			RegistryKey sourceKey = registryKey;
			try
			{
				functionQueue.LicenseKey = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30894), ControlOptions.colorInstance);
				// An empty user LicenseKey switches sourceKey to the machine subkey for the reads
				// that follow; e.g. an empty user value and a set machine value means every
				// following value comes from the machine subkey.
				if (string.IsNullOrEmpty(functionQueue.LicenseKey))
				{
					sourceKey = machineKey;
					functionQueue.LicenseKey = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30894), ControlOptions.colorInstance);
				}
				string c = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30859), ControlOptions.colorInstance);
				string identifier = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30868), ControlOptions.colorInstance);
				functionQueue.DisableDatabase(c, identifier);
				functionQueue.Username = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30877), ControlOptions.colorInstance);
				functionQueue.LicenseKey = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30894), ControlOptions.colorInstance);
				string rootNode = ControlOptions.colorInstance;
				// With no LicenseKey from either source, the last value is looked up in the user
				// subkey and then in the machine subkey; otherwise only in the source that
				// supplied the LicenseKey.
				if (string.IsNullOrEmpty(functionQueue.LicenseKey))
				{
					rootNode = CloseComponent(registryKey, MemoryConverter.PublishGroup(30927), ControlOptions.colorInstance);
					if (string.IsNullOrEmpty(rootNode))
					{
						rootNode = CloseComponent(machineKey, MemoryConverter.PublishGroup(30927), ControlOptions.colorInstance);
					}
				}
				else
				{
					rootNode = CloseComponent(sourceKey, MemoryConverter.PublishGroup(30927), ControlOptions.colorInstance);
				}
				if (!string.IsNullOrEmpty(rootNode))
				{
					functionQueue.UncheckPane(rootNode);
				}
				this.colorInstance = functionQueue.FindAssistant();
				return functionQueue;
			}
			finally
			{
				// Both opened subkeys are closed even when a read throws.
				registryKey?.Dispose();
				machineKey?.Dispose();
			}
		}

		/// <summary>
		/// Reads a string value, returning rootNode as the default when DatabaseScope.GetValue
		/// throws.
		/// </summary>
		private string CloseComponent(RegistryKey colorInstance, string nextAddress, string rootNode = null)
		{
			try
			{
				return DatabaseScope.GetValue<string>(colorInstance, nextAddress, rootNode);
			}
			catch
			{
				return rootNode;
			}
		}

		/// <summary>
		/// Writes one named value and returns true only when the local-machine write succeeded;
		/// otherwise the value goes to rootNode.
		/// </summary>
		private bool ClearMenuItem(string colorInstance, string nextAddress, RegistryKey rootNode, bool nameAvailable = true)
		{
			RegistryValueKind? valueKind = null;
			bool result = false;
			try
			{
				result = false;
				// A non-elevated instance never passes this test, because machineWriteWorks can
				// only become true inside it. An elevated one tries the machine hive on its first
				// write and keeps trying only while writes succeed.
				if (!this.nextAddress || machineWriteWorks)
				{
					try
					{
						this.nextAddress = true;
						// valueKind is filled by PluginSite.PublishGroup before each write.
						PluginSite.PublishGroup(ref valueKind);
						DatabaseScope.SetValue(RegistryHive.LocalMachine, MemoryConverter.PublishGroup(13526), colorInstance, nextAddress, valueKind);
						machineWriteWorks = true;
						result = true;
					}
					catch
					{
						machineWriteWorks = false;
					}
				}
				// When the machine write was skipped or failed, the value is written to rootNode,
				// and any error there is ignored.
				if (!result)
				{
					try
					{
						PluginSite.PublishGroup(ref valueKind);
						DatabaseScope.SetValue(rootNode, colorInstance, nextAddress, valueKind);
					}
					catch
					{
					}
				}
				else
				{
					try
					{
						// After a machine write, the user copy is deleted when nameAvailable is
						// true. Otherwise a stale non-empty user LicenseKey would win over the
						// machine value in QuoteDrive.
						if (nameAvailable)
						{
							DatabaseScope.DeleteValue(rootNode, colorInstance);
						}
					}
					catch
					{
					}
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Clears the current-user copy and disposes the key afterwards.
		/// </summary>
		public void NavigateControl()
		{
			RegistryKey registryKey = DatabaseScope.OpenCurrentUser();
			try
			{
				NavigateControl(registryKey);
			}
			finally
			{
				registryKey?.Dispose();
			}
		}

		/// <summary>
		/// Deletes the whole subkey under the given key; values that were written machine-wide stay
		/// in place.
		/// </summary>
		public void NavigateControl(RegistryKey colorInstance)
		{
			DatabaseScope.DeleteKeyTree(colorInstance, MemoryConverter.PublishGroup(13526));
		}
	}
}
