/*
 * Registers remote serializers for two CoreLib types, wraps named semaphores so they turn into
 * no-ops where they cannot be used, and stores attribute-marked settings properties in a JSON
 * file, with SharpZipLib helpers at the end. A SettingsFile owns several SerializableSettings
 * groups: Save turns each group into a name-to-string dictionary keyed by GroupName, serializes
 * the whole map as JSON and writes it while holding a per-file semaphore. Load reads the text
 * under the same semaphore, parses it, and pushes each group's dictionary back through
 * DeserializeInto. Parse failures are collected rather than thrown, and handlers of
 * ParsingExceptionsOccured receive them.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using Remoting;
using System.Text;
using CoreLib;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Reflection;
using Activator = System.Activator;
using System.Threading;

namespace Seldevel.Common {
	public static class RemoteHelper {

		/// <summary>
		/// Guards only the serializer registration, so repeated Init calls register each custom
		/// serializer once while ContractHelper.Init still runs on every call.
		/// </summary>
		static bool _initialized;

		public static void Init(ConstructType type) {

			if(!_initialized) {

				//ensure CoreLib is loaded
				new ComponentToken();

				//register custom serializers from CoreLib
				Serializer.RegisterCustomSerializer<MetaUI.MetaSettings>(
					(obj) => SerializeMetaSettings(obj),
					(t, b) => DeserializeMetaSettings(t, b)
				);
				// ExceptionBundle travels as compact UTF-8 JSON text and is read back with
				// Json.NET.
				Serializer.RegisterCustomSerializer<ExceptionManagement.ExceptionBundle>(
					(obj) => Encoding.UTF8.GetBytes(((ExceptionManagement.ExceptionBundle)obj).ToJson(Newtonsoft.Json.Formatting.None)),
					(t, b) => JsonConvert.DeserializeObject<ExceptionManagement.ExceptionBundle>(Encoding.UTF8.GetString(b))
				);

				_initialized = true;
			}

			// Runs outside the guard, so each call passes its ConstructType on even after the
			// first.
			ContractHelper.Init(type, new[] { typeof(ComponentToken).Assembly });
		}

		public static byte[] SerializeMetaSettings(object obj) {
			var msText = ((MetaUI.MetaSettings)obj).Serialize(false);
			return Encoding.UTF8.GetBytes(msText);
		}

		public static object DeserializeMetaSettings(Type type, byte[] bytes) {
			string text = Encoding.UTF8.GetString(bytes);
			return MetaUI.MetaSettings.Deserialize(text);
		}

	}
}

namespace CoreLib {

	public class PlatformSemaphore : IDisposable {

		/// <summary>
		/// True only when the database is enabled, AllocateFile is off and the probe below did not
		/// throw; when false every instance method is a no-op and waits always succeed.
		/// </summary>
		static readonly bool _isWindowsOrOSXPrism;

		readonly Semaphore _sem;

		static PlatformSemaphore() {

			if(ConnectionSite.DisableDatabase || ConnectionSite.AllocateFile) {
				_isWindowsOrOSXPrism = false;
			}
			else {
				// Probes the platform by trying to open a named semaphore; whether one exists does
				// not matter, only whether the call throws.
				try {
					Semaphore dummy;
					if(Semaphore.TryOpenExisting("ConcurrencyCheckHack-d4545258-ac68-4472-a89b-17cdd735e119", out dummy)) {
						dummy.Dispose();
					}
					_isWindowsOrOSXPrism = true;
				}
				catch {
					_isWindowsOrOSXPrism = false;
				}
			}
		}

		PlatformSemaphore(Semaphore sem) {
			_sem = sem;
		}

		public PlatformSemaphore(int initialCount, int maximumCount, string name) {
			if(_isWindowsOrOSXPrism)
				_sem = new Semaphore(initialCount, maximumCount, name);
		}

		public bool WaitOne(int millisecondsTimeout) {
			// Short-circuits to true when named semaphores are unavailable, so callers proceed as
			// if they held the lock.
			return !_isWindowsOrOSXPrism || _sem.WaitOne(millisecondsTimeout);
		}

		public static bool TryOpenExisting(string name, out PlatformSemaphore sem) {
			if(_isWindowsOrOSXPrism) {
				Semaphore innerSem;
				if(Semaphore.TryOpenExisting(name, out innerSem)) {
					sem = new PlatformSemaphore(innerSem);
					return true;
				}
			}
			else {
				// Without named semaphores this always reports success with an empty wrapper, so
				// callers never go on to construct a new semaphore.
				sem = new PlatformSemaphore(null);
				return true;
			}
			sem = null;
			return false;
		}

		/// <summary>
		/// The null-conditional calls keep Dispose and Release harmless on wrappers that hold no
		/// semaphore.
		/// </summary>
		public void Dispose() => _sem?.Dispose();

		public void Release() => _sem?.Release();
	}

	public class SettingFormatException : Exception {
		public SettingFormatException(Exception parent, string settingString, string filePath, string rawValue)
			: base("Setting loading failed", parent) {
			this.Data["settingName"] = settingString;
			this.Data["settingFileName"] = filePath;
			this.Data["rawValue"] = rawValue;
		}
	}
}

namespace Seldevel.Common {
	//represents an attribute tags a particular member to be a setting

	public class SerializableSetting : Attribute {
		public string DefaultValue;
		public SerializableSetting(string defaultValue) {
			this.DefaultValue = defaultValue;
		}
		public SerializableSetting() {
		}
	}

	//represents a set of (serializable)settings that you would generally want grouped together
	//e.g. cvar descriptions, user settings
	public abstract class SerializableSettings {
		/// <summary>
		/// Millisecond precision, so any finer ticks in a DateTime are lost on a save and load
		/// round trip.
		/// </summary>
		private const string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

		/// <summary>
		/// Types missing from this table are written with ToString; for example a bool is written
		/// as "True", which Boolean.Parse accepts on the way back.
		/// </summary>
		private static Dictionary<Type, Func<object, string>> settingSerializers
			= new Dictionary<Type, Func<object, string>> {
				{typeof(Int32), i => ((Int32)i).ToString(System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Int64), i => ((Int64)i).ToString(System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Single), i => ((Single)i).ToString(System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Double), i => ((Double)i).ToString(System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Byte), i => ((Byte)i).ToString(System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(TimeSpan), i => ((TimeSpan)i >= TimeSpan.Zero && (TimeSpan)i < TimeSpan.FromDays(1))
					? ((TimeSpan)i).ToString("hh':'mm':'ss':'fffffff", System.Globalization.CultureInfo.InvariantCulture)
					: ((TimeSpan)i).ToString("c", System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(DateTime), i => ((DateTime)i).ToUniversalTime().ToString(dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(List<string>), i => string.Join(",", (IEnumerable<string>)i)}
			};

		/// <summary>
		/// Each entry here must accept the text its counterpart serializer produces; the TimeSpan
		/// parser accepts both output formats.
		/// </summary>
		private static Dictionary<Type, Func<string, object>> settingDeserializers
			= new Dictionary<Type, Func<string, object>> {
				{typeof(string), i => i},
				{typeof(Int32), i => Int32.Parse(i, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Int64), i => Int64.Parse(i, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Single), i => Single.Parse(i, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Double), i => Double.Parse(i, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Byte), i => Byte.Parse(i, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(Boolean), i => Boolean.Parse(i)},
				{typeof(TimeSpan), i => TimeSpan.ParseExact(i, new[] { "hh':'mm':'ss':'fffffff", "c" }, System.Globalization.CultureInfo.InvariantCulture)},
				{typeof(DateTime), i => DateTime.SpecifyKind(DateTime.ParseExact(i, dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc)},
				{typeof(List<string>), i => new List<string>(i.Split(','))}
			};

		private static string settingObjectToString(object obj) {
			// A null value becomes an empty string, which is also what Serialize compares against
			// a default.
			if(obj == null)
				return "";
			Type type = obj.GetType();
			if(settingSerializers.ContainsKey(type))
				return settingSerializers[type](obj);
			else
				return obj.ToString();
		}

		/// <summary>
		/// Enums parse by name, table types use their parser, and any other type must offer a
		/// public constructor taking one string, otherwise Activator throws.
		/// </summary>
		private static object settingStringToObject(string settingString, Type type) {

			var typeInfo = type.GetTypeInfo();

			if(typeInfo.IsEnum)
				return Enum.Parse(type, settingString);

			if(settingDeserializers.ContainsKey(type))
				return settingDeserializers[type](settingString);
			else

				return Activator.CreateInstance(type, settingString);

		}

		public static T GetDefault<T>() => (T)Activator.CreateInstance(typeof(T));

		/// <summary>
		/// Properties with an attribute default get that value parsed into them; those without keep
		/// the value their type or initializer gives. A bad default string throws here, during
		/// construction.
		/// </summary>
		public SerializableSettings(string settingsGroupName) {
			this.GroupName = settingsGroupName;
			//Set the default values
			foreach(var prop in this.GetType().GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)))) {
				var attrib = prop.GetCustomAttribute<SerializableSetting>();
				if(attrib.DefaultValue != null) {
					var val = settingStringToObject(attrib.DefaultValue, prop.PropertyType);
					prop.SetValue(this, val);
				}
			}
		}

		public string GroupName {
			get; private set;
		}

		/// <summary>
		/// The type check exists because the new instance is built from T while the properties
		/// copied come from the runtime type; T needs a parameterless constructor.
		/// </summary>
		public T Clone<T>() {
			var type = this.GetType();
			if(typeof(T) != type)
				throw new Exception("Clone() generic argument and instance type mismatch. Use Clone() instead.");

			T ret = Activator.CreateInstance<T>();
			var settings = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));
			foreach(var setting in settings) {
				// Copies property values by reference, so reference-typed settings such as
				// List<string> are shared between the original and the clone.
				setting.SetValue(ret, setting.GetValue(this));
			}
			return ret;
		}

		public Dictionary<string, string> Serialize() {
			var type = this.GetType();
			// A fresh instance carries the attribute defaults, so comparing string forms against
			// it writes only settings that differ; for example an Int32 with default "5" and value
			// 5 is omitted. Subclasses need a parameterless constructor.
			var defaultInstance = Activator.CreateInstance(type);
			var settings = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));
			var settingsDictionary = new Dictionary<string, string>();
			foreach(var setting in settings)
				//If the values differs from default value, serialize it
				if(settingObjectToString(setting.GetValue(this)) != settingObjectToString(setting.GetValue(defaultInstance))) {
					settingsDictionary.Add(setting.Name, settingObjectToString(setting.GetValue(this)));
				}
			return settingsDictionary;
		}

		public static SerializableSettings DeserializeInto(object instance, Dictionary<string, string> dict, out SettingFormatException[] parsingExceptions) {
			var type = instance.GetType();

			var settings = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));
			var exceptionsList = new List<SettingFormatException>();
			var defaultInstance = Activator.CreateInstance(type);

			foreach(var setting in settings) {
				// Settings absent from the dictionary keep whatever value the instance already
				// holds.
				if(dict.ContainsKey(setting.Name)) {
					var rawString = dict[setting.Name];
					try {
						var val = settingStringToObject(rawString, setting.PropertyType);
						setting.SetValue(instance, val);
					}
					catch(Exception e) {
						// A value that fails to parse is recorded, then the setting is reset to
						// the default instance's value by round-tripping it through its string
						// form; the file path field is left empty here.
						exceptionsList.Add(new SettingFormatException(e, setting.Name, "", rawString));
						var settingString = settingObjectToString(setting.GetValue(defaultInstance));
						var val = settingStringToObject(settingString, setting.PropertyType);
						setting.SetValue(instance, val);
					}
				}
			}
			parsingExceptions = exceptionsList.ToArray();
			return (SerializableSettings)instance;
		}

		public static T Deserialize<T>(Dictionary<string, string> dict, out SettingFormatException[] parsingExceptions) {
			// The double cast lets a generic T come back from the SerializableSettings result; T
			// must derive from SerializableSettings or the cast throws.
			return (T)(object)DeserializeInto(Activator.CreateInstance<T>(), dict, out parsingExceptions);
		}
	}
}

namespace CoreLib {
	public class FileLockTimeoutException : Exception {
		public FileLockTimeoutException(string message) : base(message) {
		}
	}
}

namespace Seldevel.Common {
	public class SettingsFile {

		static SettingsFile() {
			DefaultFileName = "";
		}

		public static string DefaultFileName { get; private set; }

		public string DirectoryPath { get; private set; }

		public string FileName {
			get;
			private set;
		}
		public string FilePath {
			get {
				return Path.Combine(DirectoryPath, FileName);
			}
		}

		private SerializableSettings[] _settingsGroups;

		/// <summary>
		/// Backing delegate for the event below, read directly by Load to invoke the handlers.
		/// </summary>
		private Action<SettingFormatException[]> _parsingExceptionsOccured;
		public event Action<SettingFormatException[]> ParsingExceptionsOccured {
			add {
				var initialValue = this._parsingExceptionsOccured;
				var computedValue = initialValue;
				// Lock-free update: retries until no other thread replaced the delegate between
				// reading it and the compare-exchange.
				do {
					initialValue = computedValue;
					var newValue = (Action<SettingFormatException[]>) Delegate.Combine(initialValue, value);
					computedValue = Interlocked.CompareExchange(ref _parsingExceptionsOccured, newValue, initialValue);
				} while((object)computedValue != (object)initialValue);
			}
			remove {
				var initialValue = this._parsingExceptionsOccured;
				var computedValue = initialValue;
				do {
					initialValue = computedValue;
					var newValue = (Action<SettingFormatException[]>) Delegate.Remove(initialValue, value);
					computedValue = Interlocked.CompareExchange(ref _parsingExceptionsOccured, newValue, initialValue);
				} while((object)computedValue != (object)initialValue);
			}
		}

		public IEnumerable<SerializableSettings> SettingsGroups {
			get; private set;
		}

		public const int FILE_LOCK_WAIT_TIME = 10000;
		public const string SETTING_FILE_SEMAPHORE_NAME = "FILE_CONCURRENCY_CHECK_";
		/// <summary>
		/// The path is Base64-encoded so each file gets its own semaphore name; for example the
		/// path "a" yields "FILE_CONCURRENCY_CHECK_YQ==".
		/// </summary>
		private string SemaphoreName => SETTING_FILE_SEMAPHORE_NAME +
						System.Convert.ToBase64String(System.Text.Encoding.UTF8
							.GetBytes(this.FilePath));

		private void lockFile(Action protectedCode) {
			PlatformSemaphore sem;
			// Reuses a semaphore another process already created, otherwise creates one with a
			// single slot so only one holder enters at a time.
			if(!PlatformSemaphore.TryOpenExisting(this.SemaphoreName, out sem)) {
				sem = new PlatformSemaphore(1, 1, this.SemaphoreName);
			}
			// Waits at most FILE_LOCK_WAIT_TIME milliseconds (10 seconds) and throws instead of
			// running the code without the lock.
			if(!sem.WaitOne(FILE_LOCK_WAIT_TIME)) {
				throw new FileLockTimeoutException("Failed to write to file: " + this.FilePath + ". Semaphore wait timed out.");
			}
			try {
				protectedCode();
			}
			finally {
				// Released in finally so an exception thrown by the protected code does not leave
				// the file locked for other processes.
				sem.Release();
			}
		}

		public SettingsFile(string directoryPath, string fileName, params SerializableSettings[] settingsGroups) {
			this.Init(settingsGroups, fileName, directoryPath);
		}

		private void Init(IList<SerializableSettings> settingsGroups, string fileName, string directoryPath) {
			// Copies the incoming list, so later changes to the caller's collection do not affect
			// which groups are loaded or saved.
			this._settingsGroups = settingsGroups.ToArray();
			this.SettingsGroups = settingsGroups.ToArray();
			this.FileName = fileName;
			this.DirectoryPath = directoryPath;
			// The existence check is repeated inside the lock because File.CreateText truncates an
			// existing file; the outer check only avoids taking the lock when the file is already
			// there.
			if(!File.Exists(this.FilePath)) {
				lockFile(() => {
					if(!File.Exists(this.FilePath)) {
						using(var f = File.CreateText(this.FilePath)) {
						}
					}
				});
			}
		}

		public void Load() {
			string serializedSettings = string.Empty;
			// Only the file read is locked; JSON parsing and applying the values happen after the
			// semaphore is released.
			lockFile(() => serializedSettings = File.ReadAllText(this.FilePath));
			var parsingExceptions = new List<SettingFormatException>();
			Dictionary<string, Dictionary<string, string>> groupsDictionary;
			try {
				// An empty file, such as the one Init creates, deserializes to null, which becomes
				// an empty map so no group is changed.
				groupsDictionary = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(serializedSettings) ?? new Dictionary<string, Dictionary<string, string>>();
			}
			catch(JsonException e) {
				groupsDictionary = new Dictionary<string, Dictionary<string, string>>();
				parsingExceptions.Add(new SettingFormatException(e, "Invalid JSON document.", "", ""));
			}
			for(int i = 0; i < _settingsGroups.Length; i++) {
				var group = _settingsGroups[i];
				Dictionary<string, string> settingDictionary;
				// Groups whose name is missing from the file keep their current values.
				if(groupsDictionary.TryGetValue(group.GroupName, out settingDictionary)) {

					SettingFormatException[] settingsExceptions;
					SerializableSettings.DeserializeInto(group, settingDictionary, out settingsExceptions);
					parsingExceptions.AddRange(settingsExceptions);
				}
			}
			// Handlers run only when at least one exception was collected, on the thread that
			// called Load.
			if(parsingExceptions.Count > 0 && _parsingExceptionsOccured != null)
				_parsingExceptionsOccured(parsingExceptions.ToArray());
		}

		public void Save() {
			var dict = new Dictionary<string, Dictionary<string, string>>();
			foreach(var group in _settingsGroups) {
				// Dictionary.Add throws if two groups share a GroupName, so group names must be
				// unique within a file.
				dict.Add(group.GroupName, group.Serialize());
			}
			var settingsString = JsonConvert.SerializeObject(dict, Newtonsoft.Json.Formatting.Indented);

			// Serialization happens before the lock so that only the write itself holds the
			// semaphore.
			lockFile(() => File.WriteAllText(this.FilePath, settingsString));
		}
	}
}

namespace CoreLib {
	public static class ZipFileExtensions {

		public static byte[] ReadAllBytes(this ICSharpCode.SharpZipLib.Zip.ZipFile zipFile, ICSharpCode.SharpZipLib.Zip.ZipEntry entry) {
			// The buffer length comes from the entry's declared size; reading stops early if the
			// stream ends, and the rest of the buffer stays zero.
			var buffer = new byte[entry.Size];
			using(var stream = zipFile.GetInputStream(entry)) {
				int offset = 0;
				while(offset < buffer.Length) {
					int read = stream.Read(buffer, offset, buffer.Length - offset);
					if(read <= 0)
						break;
					offset += read;
				}
			}
			return buffer;
		}

		public static byte[] ReadAllBytes(this ICSharpCode.SharpZipLib.Zip.ZipFile zipFile, string path) {
			// Picks the first file entry whose name matches ignoring case; directory entries are
			// skipped, and an absent entry raises ArgumentException.
			var entry = zipFile.OfType<ICSharpCode.SharpZipLib.Zip.ZipEntry>().FirstOrDefault(e => e.IsFile && string.Equals(e.Name, path, StringComparison.InvariantCultureIgnoreCase));
			if(entry == null)
				throw new ArgumentException("File not found: " + path);
			return zipFile.ReadAllBytes(entry);
		}

		public static string ReadAllText(this ICSharpCode.SharpZipLib.Zip.ZipFile zipFile, string path) => Encoding.UTF8.GetString(zipFile.ReadAllBytes(path));

		class StreamDataSource : ICSharpCode.SharpZipLib.Zip.IStaticDataSource {

			Stream stream;
			public StreamDataSource() {
			}

			public Stream Stream {
				get {
					return stream;
				}
				set {
					stream = value;
				}
			}

			/// <summary>
			/// SharpZipLib pulls the data through this method, receiving the same stream the caller
			/// assigned.
			/// </summary>
			public Stream GetSource() {
				return Stream;
			}
		}

		public static void AddFile(this ICSharpCode.SharpZipLib.Zip.ZipFile zipFile, string filePath, string fileContents) {
			zipFile.AddFile(filePath, Encoding.UTF8.GetBytes(fileContents));
		}

		public static void AddFile(this ICSharpCode.SharpZipLib.Zip.ZipFile zipFile, string filePath, byte[] data) {

			// CommitUpdate runs inside the using block because the archive reads the memory stream
			// during commit, before the stream is disposed.
			using(var memorystream = new MemoryStream(data)) {
				zipFile.BeginUpdate();
				zipFile.Add(new StreamDataSource() { Stream = memorystream }, filePath);
				zipFile.CommitUpdate();
			}
		}
		/// <summary>
		/// Filters the archive's entries down to files, leaving directory entries out.
		/// </summary>
		public static IEnumerable<ICSharpCode.SharpZipLib.Zip.ZipEntry> GetFiles(this ICSharpCode.SharpZipLib.Zip.ZipFile zipFile)
			=> zipFile.OfType<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Where(z => z.IsFile);
	}
}
