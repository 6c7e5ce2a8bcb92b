using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CoreLib;
using Newtonsoft.Json;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// I bundle exception data for quick transport.
    /// </summary>
    public class ExceptionBundle
    {
        /// <summary>
        /// Version of the report format.
        /// </summary>
        public int ReportVersion { get; set; } = 2;
        #region Postmortem exception history
        #region private members
        /// <summary>
        /// exception messages to outer
        /// </summary>
        List<string> _exceptionMessages;
        /// <summary>
        /// stack traces to outer
        /// </summary>
        List<string> _exceptionStackTraces;
        /// <summary>
        /// original stack traces to outer
        /// </summary>
        List<string> _originalExceptionStackTraces;
        /// <summary>
        /// any extra data for the exception
        /// </summary>
        List<Dictionary<string, string>> _exceptionProperties;
        /// <summary>
        /// any actual data property of the exception
        /// </summary>
        List<Dictionary<string, string>> _exceptionData;
        Exception _exception;

        /// <summary>
        /// The full type name (FullName) of the originating exception. Note that the exception's ToString() method will not provide this. Some exceptions are wrapped so this will provide the FullName of the real exception.
        /// </summary>
        string _exceptionType;

        static SHA256 _shaProvider;
        #endregion

        #region public members
        /// <summary>
        /// Captures a new Id and the UTC time at construction. The derived lists and strings are
        /// not built here; each getter builds its value from the exception on first read.
        /// </summary>
        public ExceptionBundle(Exception ex)
        {
            _exception = ex;
            this.Id = Guid.NewGuid().ToString();
            this.DateTimeOccured = DateTime.UtcNow;
            this.FullVersion = FileInvoker.PublishGroup.FullVersion;
        }
        /// <summary>
        /// for deserialization
        /// </summary>
        public ExceptionBundle()
        {
        }

        /// <summary>
        /// source exception messages
        /// </summary>
        public List<string> ExceptionMessages { get { if (_exceptionMessages == null && _exception != null) _exceptionMessages = AddinOptions.Flatten(_exception).Reverse().Select(ex => string.Format(ViewTree.PublishGroup(68138), ex.GetType(), ex.Message)).ToList(); return _exceptionMessages; } set => _exceptionMessages = value; }

        /// <summary>
        /// source exception stack traces
        /// </summary>
        public List<string> ExceptionStackTraces
        {
            get
            {
                // When _exception is null, as after deserialization, the getter returns whatever
                // was assigned and never rebuilds it.
                if (_exceptionStackTraces == null && _exception != null)
                    _exceptionStackTraces = AddinOptions.Flatten(_exception).Reverse().SelectMany(ex => AddinOptions.GetExtendedStack(ex)).ToList();
                return _exceptionStackTraces;
            }
            set => _exceptionStackTraces = value;
        }
        /// <summary>
        /// Source exception stack traces.
        /// </summary>
        public List<string> OriginalExceptionStackTraces
        {
            get { if (_originalExceptionStackTraces == null && _exception != null) _originalExceptionStackTraces = AddinOptions.Flatten(_exception).Reverse().SelectMany(ex => AddinOptions.GetExtendedStack(ex)).ToList(); return _originalExceptionStackTraces; }
            set => _originalExceptionStackTraces = value;
        }

        /// <summary>
        /// any extended data on the Exception. Note that this does not include data, which is in a separate property.
        /// </summary>
        public List<Dictionary<string, string>> ExceptionProperties
        {
            get { if (_exceptionProperties == null && _exception != null) _exceptionProperties = AddinOptions.CollectProperties(_exception); return _exceptionProperties; }
            set => _exceptionProperties = value;
        }

        /// <summary>
        /// Full, descriptive version.
        /// </summary>
        public string FullVersion { get; set; }

        /// <summary>
        /// contains the contents of the Exception.Data property, which is very distinct from Exceptions extended properties.
        /// </summary>
        public List<Dictionary<string, string>> ExceptionData
        {
            get { if (_exceptionData == null && _exception != null) _exceptionData = AddinOptions.CollectData(_exception); return _exceptionData; }
            set => _exceptionData = value;
        }

        /// <summary>
        /// Access the original exception that this bundle represents. Not serialized with bundle.
        /// </summary>
        [JsonIgnore]
        public Exception OriginalException => _exception;

        /// <summary>
        /// A unique ID for this exception bundle, so it can later be referenced/identified.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// the cloud ID
        /// </summary>
        public long CloudID { get; set; }

        /// <summary>
        /// Contains the primary screenshot of the application at the time of making this report.
        /// </summary>
        [JsonIgnore]
        public byte[] Screenshot { get; set; }

        /// <summary>
        /// zipped master file
        /// </summary>
        [JsonIgnore]
        public byte[] ZippedMasterFile { get; set; }

        /// <summary>
        /// license info
        /// </summary>
        public string[] LicenseInfo { get; set; }

        /// <summary>
        /// cloud connection info
        /// </summary>
        public string[] CloudConnectInfo { get; set; }

        /// <summary>
        ///  various system info
        /// </summary>
        public List<string> SystemState { get; set; }

        /// <summary>
        /// all system running services or processes
        /// </summary>
        public List<string> SystemRunnningProcesses { get; set; }

        /// <summary>
        /// Calculated as DateTime.UtcNow.
        /// </summary>
        public DateTime DateTimeOccured { get; set; }

        /// <summary>
        /// the serialized settings, if any
        /// </summary>
        public string SerializedSettings { get; set; }

        /// <summary>
        /// copies of thread stack traces if available
        /// </summary>
		public Dictionary<string, string[]> ThreadStackTraces { get; set; }

        /// <summary>
        /// Set to true if this is a client trying to report an exception that originated on the server.
        /// </summary>
        public bool WasServiceBoundaryException { get; set; }
        #endregion
        #endregion

        #region public, derived properties for use towards custom exception handling and filtering
        string _stackTraceHash;
        string _fullTypeName;
        string _displayMessage;
        string _shortDisplayMessage;

        /// <summary>
        /// The full type name (FullName) of the originating exception. Note that the exception's ToString() method will not provide this. Some exceptions are wrapped so this will provide the FullName of the real exception.
        /// </summary>
        public string ExceptionType
        {
            // The type comes from the exception chosen by NavigateControl, not from the outer
            // exception passed in, so wrappers do not mask the real type.
            get { if (_exceptionType == null && _exception != null) _exceptionType = AddinOptions.Unwrap(_exception).GetType().FullName; return _exceptionType; }
            set => _exceptionType = value;
        }

        /// <summary>
        /// hash of specified exception, built from the stack traces and full type names.
        /// </summary>
        public string StackTraceHash
        {
            get
            {
                // Computed lazily and cached. A deserialized bundle has no exception, so it keeps
                // whatever value was set or read from JSON.
                if (_stackTraceHash == null && _exception != null)
                {
                    // Each exception contributes its full type name plus its raw stack trace, in
                    // the order produced by Reverse(). Messages are left out, so errors that
                    // differ only in message text hash alike.
                    string allStackTraces = string.Join(ViewTree.PublishGroup(346), AddinOptions.Flatten(_exception).Reverse().Select(ex => ex.GetType().FullName + ViewTree.PublishGroup(1743) + ex.StackTrace));
                    // The SHA256 instance is created on first use and then held in a static field,
                    // so every bundle in the process shares it after that. The result is a 32-byte
                    // digest.
                    byte[] hash = (_shaProvider ?? (_shaProvider = SHA256.Create())).ComputeHash(Encoding.UTF8.GetBytes(allStackTraces));
                    // BitConverter renders the 32 bytes as hex pairs joined by a separator;
                    // removing the separator leaves a 64-character hex string, so equal chains of
                    // types and traces always give the same hash for grouping.
                    _stackTraceHash = BitConverter.ToString(hash).Replace(ViewTree.PublishGroup(3670), String.Empty);
                }
                return _stackTraceHash;
            }
            set => _stackTraceHash = value;
        }

        /// <summary>
        /// The full type name of the originating exception.
        /// </summary>
        public string FullTypeName
        {
            get { if (_fullTypeName == null && _exception != null) _fullTypeName = AddinOptions.Unwrap(_exception).GetType().FullName; return _fullTypeName; }
            set => _fullTypeName = value;
        }

        /// <summary>
        /// Returns true if the T passed to this method is equal to this exceptions FullTypeName
        /// </summary>
        /// <typeparam name="T">an Exception type</typeparam>
        /// <returns>true or false</returns>
        public bool IsExceptionType<T>() where T : Exception
        {
			// Compares full names as strings, so only an exact type match counts. A base type of
			// the stored type returns false, and a null FullTypeName also gives false.
			return typeof(T).FullName.Equals(this.FullTypeName);
        }

        /// <summary>
        /// A long display of the type and message, with stack traces from all nested exceptions.
        /// </summary>
        public string DisplayMessage
        {
            // Built once and trimmed, so leading and trailing whitespace from the first and last
            // parts is dropped.
            get { if (_displayMessage == null && _exception != null) _displayMessage = string.Join(ViewTree.PublishGroup(66697), AddinOptions.Flatten(_exception).Reverse().Select(ex => ex.GetType().FullName + ViewTree.PublishGroup(217) + ex.Message + ViewTree.PublishGroup(346) + string.Join(ViewTree.PublishGroup(346), AddinOptions.GetExtendedStack(ex)))).Trim(); return _displayMessage; }
            set => _displayMessage = value;
        }

        /// <summary>
        /// the shortest possible description of the error. This should generally be the actualy exception message of the bottom-level Exception in the chain.
        /// </summary>
        public string ShortDisplayMessage
        {
            // Uses the same chosen exception as FullTypeName, so the short message and the type
            // always describe the same exception.
            get { if (_shortDisplayMessage == null && _exception != null) _shortDisplayMessage = AddinOptions.Unwrap(_exception).Message; return _shortDisplayMessage; }
            set => _shortDisplayMessage = value;
        }
        #endregion

        /// <summary>
        /// A client exception bundle, if this one is a server boundary exception.
        /// </summary>
        public ExceptionBundle ClientBoundaryExceptionBundle { get; set; }

        /// <summary>
        /// The state object supplies both lists; any values already held in these two properties
        /// are replaced.
        /// </summary>
        public void SetSystemState(ActionOptions state)
        {
            this.SystemState = state.QuoteDrive();
            this.SystemRunnningProcesses = state.ann;
        }

        /// <summary>
        /// Serialize into JSON (prettified or not).
        /// </summary>
		/// <param name="format">the level of json prettification</param>
        public string ToJson(Formatting format = Formatting.None)
        {
            // Serializes all public properties except those marked JsonIgnore. Reading a lazy
            // getter here fills its cache as a side effect.
            return JsonConvert.SerializeObject(this, format);
        }

        /// <summary>
        /// Converts to a compressed ZIP file with the JSON file and, if present, the serialized settings
        /// </summary>
        /// <returns>a zipped byte array</returns>
        public byte[] ToZip()
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the memory stream usable after the archive is disposed. The
                // archive must be disposed before ToArray, because disposal writes the central
                // directory and without it the bytes are not a valid zip.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
                {
                    // Each entry stream is disposed before the next entry is created, because in
                    // Create mode only one entry may be open at a time.
                    using (var infoStream = archive.CreateEntry(ViewTree.PublishGroup(66702), CompressionLevel.Fastest).Open())
                    using (var infoWriter = new StreamWriter(infoStream))
                    {
                        // Screenshot, ZippedMasterFile and OriginalException are JsonIgnore, so
                        // none of them end up in this entry.
                        infoWriter.Write(this.ToJson(Formatting.Indented));
                    }

                    // The settings entry is written only when there is non-empty text, so an
                    // archive can hold either one entry or two.
                    if (!string.IsNullOrEmpty(this.SerializedSettings))
                    {
                        using (var infoStream = archive.CreateEntry(ViewTree.PublishGroup(66719), CompressionLevel.Fastest).Open())
                        using (var infoWriter = new StreamWriter(infoStream))
                        {
                            infoWriter.Write(this.SerializedSettings);
                        }
                    }
                }
                // Runs after the archive block closes, so the returned array holds the finished
                // archive.
                return stream.ToArray();
            }
        }
    }
}
