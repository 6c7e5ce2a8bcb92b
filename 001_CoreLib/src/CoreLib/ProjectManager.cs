/*
 * Parses a serialized license bundle and exposes its contents as typed properties. It also builds
 * and reads the text forms of a license-key record. ProjectManager.ClearMenuItem first splits the
 * bundle into outer key=value lines, then base64-decodes the "details" block and stores the result
 * of the signature check. It splits the decoded details into a second dictionary and maps known
 * keys to properties, shifting every date by the bundle's serverOffset. Several boolean properties
 * compare those dates with the current UTC time. FunctionQueue stores the key, SKU, email, product
 * type and a details/signature text, and converts them through the paired
 * CloseComponent/ClearMenuItem and QuoteBookmark/UncheckPane forms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Utils;
using Seldevel.Licensing;

namespace CoreLib
{
    public class ProjectManager
    {
        /// <summary>
        /// Key/value pairs from the decoded, signed "details" block; lookups ignore case, and it
        /// stays empty when the bundle lacks "details" or "signature".
        /// </summary>
        private readonly Dictionary<string, string> Dictionary =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Key/value pairs from the outer bundle lines (for example "details" and "signature"); it
        /// is cleared and refilled by each ClearMenuItem call.
        /// </summary>
        private readonly Dictionary<string, string> FileSearchResultDictionary =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Minutes added to every date parsed by ResolveBitmap; IncreasePlugin sets it from the
        /// "serverOffset" entry.
        /// </summary>
        private TimeSpan _serverSurfaceOffset;

        public DateTime Expiration { get; private set; }

        public Version Version { get; private set; }

        public string BuildVersion { get; private set; }

        public string MachineSpecificID { get; private set; }

        public string[] Purchases { get; private set; }

        public bool ValidSignature { get; private set; }

        public DateTime RequestIssuedTime { get; private set; }

        public DateTime MaintenanceExpiration { get; private set; }

        public LicenseStatusMode Edition { get; private set; }

        public int LicenseCount { get; private set; }

        public bool KeyOK { get; private set; }

        public int KeyOkValue { get; private set; }

        public string LicenseKey { get; private set; }

        public string[] Groups { get; private set; }

        public string Email { get; private set; }

        public string[] Flags { get; private set; }

        public string Message { get; private set; }

        public string MaintenanceMessage { get; private set; }

        public Uri MaintenanceUrl { get; private set; }

        public string OriginalSerializedBundle { get; private set; }

        public DateTime? StopDate { get; private set; }

        public bool IsSubscription { get; private set; }

        public DateTime SubRenew { get; private set; }

        public DateTime SubTerm { get; private set; }

        public SubscriptionStatus SubscriptionStatus { get; private set; }

        public bool Overuse { get; private set; }

        public string OveruseMessage { get; private set; }

        public string OveruseOverride { get; private set; }

        public bool CloudConnectEnabled { get; private set; }

        public bool CanOveruseOverride { get; private set; }

        public string SessionID { get; private set; }

        public float? SessionTimeoutMinutes { get; private set; }

        public bool PrivacyMode { get; private set; }

        public bool FreshFromServer { get; private set; }

        public string PublishGroup()
        {
            // Each detail entry is written as key, "xx", value, and the entries are joined with
            // commas.
            return string.Join(",", Dictionary.Select(kv => string.Concat(kv.Key, "xx", kv.Value)).ToArray());
        }

        public void QuoteDrive()
        {
            SessionID = "";
        }

        public string NavigateControl(string key)
        {
            string result;
            // Missing keys give an empty string rather than null.
            if (Dictionary.TryGetValue(key, out result))
            {
                return result;
            }
            return "";
        }

        public string AllocateFile(string key)
        {
            string result;
            if (FileSearchResultDictionary.TryGetValue(key, out result))
            {
                return result;
            }
            return "";
        }

        public void FindXmlFile(string key, string value)
        {
            // Any value stored here is lost on the next ClearMenuItem, which clears this
            // dictionary.
            FileSearchResultDictionary[key] = value;
        }

        public bool DisableDatabase
        {
            get
            {
                // With no stop date, the database is never reported as disabled.
                if (StopDate.HasValue)
                {
                    return DateTime.Compare(StopDate.Value, DateTime.UtcNow) < 0;
                }
                return false;
            }
        }

        public bool UncheckPane
        {
            get
            {
                // SubTerm is only filled for subscriptions, so otherwise it stays
                // DateTime.MinValue and this is true.
                return DateTime.Compare(SubTerm, DateTime.UtcNow) < 0;
            }
        }

        public bool QuoteBookmark
        {
            get
            {
                // Active and Failed subscriptions run until the terminate date; any other status
                // uses the renewal date.
                if (SubscriptionStatus == SubscriptionStatus.Active || SubscriptionStatus == SubscriptionStatus.Failed)
                {
                    return DateTime.Compare(SubTerm, DateTime.UtcNow) < 0;
                }
                return DateTime.Compare(SubRenew, DateTime.UtcNow) < 0;
            }
        }

        public bool UnregisterPlugin
        {
            get
            {
                // If no expiration was parsed (and the bundle was not offline), Expiration is
                // DateTime.MinValue, so this reports expired.
                return DateTime.Compare(Expiration, DateTime.UtcNow) < 0;
            }
        }

        public bool FindAssistant => string.IsNullOrEmpty(MaintenanceMessage) ? true : false;

        public bool CloseComponent(DateTime optionalValidationTime)
        {
            // Local and Unspecified times are converted with ToUniversalTime (Unspecified is
            // treated as local) so that they compare with the UTC MaintenanceExpiration.
            if (optionalValidationTime.Kind != DateTimeKind.Utc)
            {
                optionalValidationTime = optionalValidationTime.ToUniversalTime();
            }

            return DateTime.Compare(MaintenanceExpiration, optionalValidationTime) < 0;
        }

        public void ClearMenuItem(string serialized, string newC, bool offlineBundle)
        {
            OriginalSerializedBundle = serialized;
            // Every ",xx" sequence becomes "!" before the lines are split.
            string str = serialized.Replace(",xx", "!").Replace(String.Format(",{0}", "xx"), "!");

            string[] parts = str.Split('\n');

            // Both dictionaries are reset, but properties are not; on a reused instance, a
            // property whose key is absent keeps its earlier value.
            FileSearchResultDictionary.Clear();
            Dictionary.Clear();

            string strTemp;

            foreach (string innerPart in parts)
            {
                // The limit of 2 keeps any '=' inside the value, such as base64 padding; lines
                // without '=' are skipped.
                string[] keyAndValue = innerPart.Split(new char[] { '=' }, 2);

                if (keyAndValue.Length == 2)
                {
                    FileSearchResultDictionary[keyAndValue[0]] = keyAndValue[1];
                }
            }

            if (FileSearchResultDictionary.ContainsKey("details"))
            {
                if (FileSearchResultDictionary.ContainsKey("signature"))
                {
                    byte[] licenseMessage = Convert.FromBase64String(FileSearchResultDictionary[@"details"]);
                    string details = System.Text.Encoding.UTF8.GetString(licenseMessage);

                    byte[] signature = Convert.FromBase64String(FileSearchResultDictionary[@"signature"]);
                    // The decoded details bytes, the decoded signature and newC go to
                    // CommandTypeSymbolDictionary.NavigateControl, and its result is stored as
                    // ValidSignature; parsing continues whatever it returns.
                    ValidSignature = CommandTypeSymbolDictionary.NavigateControl(licenseMessage, signature, newC);

                    parts = details.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string innerPart in parts)
                    {
                        string[] keyAndValue = innerPart.Split(new char[] { '=' }, 2);

                        if (keyAndValue.Length >= 1)
                        {
                            // Lines without '=' get an empty value; Add throws on a key repeated
                            // in any letter case, because the dictionary ignores case.
                            Dictionary.Add(keyAndValue[0], keyAndValue.Length > 1 ? keyAndValue[1].Trim() : String.Empty);
                        }
                    }
                }
            }

            // This must run before the date fields below, because ResolveBitmap adds the offset it
            // sets.
            IncreasePlugin(Dictionary);

            if (Dictionary.TryGetValue("overuseMessage", out strTemp))
            {
                // This is decoded with Encoding.Default; the UTF-8 decode further down only runs
                // if this result is empty.
                OveruseMessage = System.Text.Encoding.Default.GetString(Convert.FromBase64String(strTemp));
            }

            if (Dictionary.TryGetValue("expiration", out strTemp))
            {
                Expiration = ResolveBitmap(strTemp);
            }
            else if (offlineBundle)
            {
                // An offline bundle without an expiration is treated as valid for 20 years from
                // now.
                Expiration = DateTime.UtcNow.AddYears(20);
            }

            if (Dictionary.TryGetValue("version", out strTemp))
            {
                BuildVersion = strTemp;
                Version v = new Version(strTemp);
                Version = new Version(v.Major, v.Minor, v.Revision > 0 ? v.Revision : 0, v.Build > 0 ? v.Build : 0);
            }

            if (Dictionary.TryGetValue("machineSpecificID", out strTemp))
            {
                MachineSpecificID = strTemp;
            }

            if (Dictionary.TryGetValue("purchases", out strTemp))
            {
                Purchases = strTemp.Split(',');
            }

            if (Dictionary.TryGetValue("requestIssuedTime", out strTemp))
            {
                RequestIssuedTime = ResolveBitmap(strTemp);
            }

            if (Dictionary.TryGetValue("maintenance_expiration", out strTemp))
            {
                MaintenanceExpiration = ResolveBitmap(strTemp);
            }

            if (Dictionary.TryGetValue("session_id", out strTemp))
            {
                SessionID = strTemp;
            }

            if (Dictionary.TryGetValue("sessionTimeoutMinutes", out strTemp))
            {
                float sessionTimeoutMinutes = 0;

                if (float.TryParse(strTemp, out sessionTimeoutMinutes))
                {
                    SessionTimeoutMinutes = sessionTimeoutMinutes;
                }
            }

            // Reset on every parse; it stays Unknown when productType is absent or not an integer.
            Edition = LicenseStatusMode.Unknown;
            if (Dictionary.TryGetValue("productType", out strTemp))
            {
                int typeCode = 0;

                if (int.TryParse(strTemp, out typeCode))
                {
                    Edition = (LicenseStatusMode)typeCode;
                }
            }

            if (Dictionary.TryGetValue("licenseCount", out strTemp))
            {
                // Int32.Parse throws FormatException on a non-numeric count, which aborts the rest
                // of the parse.
                LicenseCount = Int32.Parse(strTemp);
            }

            if (Dictionary.TryGetValue("keyOK", out strTemp))
            {
                // Only the exact text "1" sets KeyOK, while KeyOkValue keeps the number; a
                // non-numeric value throws.
                KeyOK = strTemp.Equals("1");
                KeyOkValue = Int32.Parse(strTemp);
            }

            if (Dictionary.TryGetValue("key", out strTemp))
            {
                LicenseKey = strTemp;
            }

            if (Dictionary.TryGetValue("groups", out strTemp))
            {
                Groups = strTemp.Split(',');
            }

            if (Dictionary.TryGetValue("email", out strTemp))
            {
                Email = strTemp;
            }

            if (Dictionary.TryGetValue("flags", out strTemp))
            {
                Flags = strTemp.Split(',');
            }
            else
            {
                Flags = new string[0];
            }

            if (Dictionary.TryGetValue("message", out strTemp))
            {
                // "&newline;" is replaced before "&amp;", so "&amp;newline;" ends up as the
                // literal text "&newline;" rather than a line break.
                Message = strTemp.Replace("&newline;", System.Environment.NewLine).Replace("&amp;", "&");
            }

            if (Dictionary.TryGetValue("maintenance_message", out strTemp))
            {
                MaintenanceMessage = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(strTemp));
            }

            if (Dictionary.TryGetValue("maintenance_url", out strTemp))
            {
                // The decoded text must be an absolute URI, or the Uri constructor throws.
                MaintenanceUrl = new Uri(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(strTemp)));
            }

            if (Dictionary.TryGetValue("stop_date", out strTemp))
            {
                StopDate = ResolveBitmap(strTemp);
            }

            if (Dictionary.TryGetValue("overuse", out strTemp))
            {
                Overuse = String.Equals(strTemp, "1");
            }

            if (Dictionary.TryGetValue("overuseMessage", out strTemp))
            {
                if (String.IsNullOrEmpty(OveruseMessage))
                {
                    OveruseMessage = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(strTemp));
                }
            }

            if (Dictionary.TryGetValue("overuse_override", out strTemp))
            {
                OveruseOverride = strTemp;
                // An empty override value counts as no override.
                CanOveruseOverride = !String.IsNullOrEmpty(strTemp);
            }
            else
            {
                OveruseOverride = "";
                CanOveruseOverride = false;
            }

            if (Dictionary.TryGetValue("subscription", out strTemp))
            {
                IsSubscription = strTemp.Equals("1");
            }
            else
            {
                IsSubscription = false;
            }

            if (IsSubscription)
            {
                if (Dictionary.TryGetValue("subscriptionExpirationDate", out strTemp))
                {
                    SubRenew = ResolveBitmap(strTemp);
                }

                if (Dictionary.TryGetValue("subscriptionTerminateDate", out strTemp))
                {
                    SubTerm = ResolveBitmap(strTemp);
                }

                // A subscription with a missing or unrecognised status is treated as Terminated.
                SubscriptionStatus = SubscriptionStatus.Terminated;
                if (Dictionary.TryGetValue("subscriptionStatus", out strTemp))
                {
                    if (string.Equals(strTemp, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        SubscriptionStatus = SubscriptionStatus.Active;
                    }
                    else if (string.Equals(strTemp, "Cancelled", StringComparison.OrdinalIgnoreCase))
                    {
                        SubscriptionStatus = SubscriptionStatus.Cancelled;
                    }
                    else if (string.Equals(strTemp, "Failed", StringComparison.OrdinalIgnoreCase))
                    {
                        SubscriptionStatus = SubscriptionStatus.Failed;
                    }
                }
            }

            // The match is exact and case-sensitive against the comma-split entries, which are not
            // trimmed; PrivacyMode is only ever set to true, never cleared here.
            if (Flags.Contains("privacyMode"))
            {
                PrivacyMode = true;
            }

            CloudConnectEnabled = Flags.Contains("cloudConnect");
        }

        public static ProjectManager SearchBookmark(string serialized, string newC, bool offlineBundle = false)
        {
            // A null bundle becomes an empty string, so the parse yields empty dictionaries and
            // default properties (Flags becomes an empty array).
            if (serialized == null)
            {
                serialized = string.Empty;
            }

            ProjectManager result = new ProjectManager();

            result.ClearMenuItem(serialized, newC, offlineBundle);
            // FreshFromServer simply mirrors the offlineBundle argument.
            result.FreshFromServer = offlineBundle;

            return result;
        }

        public void IncreasePlugin(Dictionary<string, string> dict)
        {
            // The offset is reset first so that a bundle without serverOffset does not inherit one
            // from an earlier parse.
            _serverSurfaceOffset = TimeSpan.Zero;

            string strTemp = String.Empty;

            if (dict.TryGetValue("serverOffset", out strTemp))
            {
                int offsetMinutes = 0;

                // A non-integer offset is ignored, leaving zero.
                if (int.TryParse(strTemp, out offsetMinutes))
                {
                    _serverSurfaceOffset = TimeSpan.FromMinutes(offsetMinutes);
                }
            }
        }

        /// <summary>
        /// The text must be exactly yyyy-MM-dd or ParseExact throws. The result is midnight plus
        /// the offset, marked UTC; with serverOffset 90 it is 01:30 of that day.
        /// </summary>
        public DateTime ResolveBitmap(string date)
        {
            DateTime oDate = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            oDate = oDate + _serverSurfaceOffset;
            return new DateTime(oDate.Ticks, DateTimeKind.Utc);
        }
    }

    public class FunctionQueue : IEquatable<FunctionQueue>
    {
        private const int _version = 1;
        public string PluginKey;
        public string LicenseKey;
        public string SkuKey;
        public string Email;
        public string Username;
        public LicenseStatusMode ProductType;

        public FunctionQueue()
        {
        }

        /// <summary>
        /// Input is "license:sku". Empty pieces are dropped, so "a::b" still works. Any piece after
        /// the second is ignored. With fewer than two pieces both keys stay unchanged.
        /// </summary>
        public void PublishGroup(string licenseKeyAndSkuKey)
        {
            string[] keyProps = licenseKeyAndSkuKey.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (keyProps.Length >= 2)
            {
                SkuKey = keyProps[1];
                LicenseKey = keyProps[0];
            }
        }

        public string QuoteDrive()
        {
            return String.Format("{0}:{1}", LicenseKey, SkuKey);
        }

        /// <summary>
        /// True when a details/signature text is stored.
        /// </summary>
        public bool NavigateControl => !String.IsNullOrEmpty(PluginKey);

        public string AllocateFile()
        {
            // "details=" is 8 characters. For "details=ABC\nsignature=XYZ\n", the start is 8,
            // "signature=" is at 12, and the length is 12-8-1=3, giving "ABC". A null PluginKey or
            // missing marker throws.
            int recordStart = PluginKey.IndexOf("details=") + 8;
            int recordLength = PluginKey.IndexOf("signature=") - recordStart - 1;

            return PluginKey.Substring(recordStart, recordLength).Replace(",xx", "");
        }

        public string FindXmlFile()
        {
            // "signature=" is 10 characters, so the same example starts at 22 and yields "XYZ"
            // after the trailing newline is trimmed.
            int recordStart = PluginKey.IndexOf("signature=") + 10;
            return PluginKey.Substring(recordStart).Replace(",xx", "").TrimEnd('\n');
        }

        public void DisableDatabase(string serializedLicense, string signatureBase64)
        {
            if (!String.IsNullOrEmpty(serializedLicense) && !String.IsNullOrEmpty(signatureBase64))
            {
                // This builds the same details/signature line layout that
                // ProjectManager.ClearMenuItem reads and AllocateFile/FindXmlFile slice.
                PluginKey = String.Format("details={0}\nsignature={1}\n", serializedLicense, signatureBase64);
            }
            else
            {
                PluginKey = "";
            }
        }

        public void UncheckPane(string ProbeKeyString)
        {
            if (String.IsNullOrEmpty(ProbeKeyString))
            {
                return;
            }
            // The input is base64 of UTF-8 text, as produced by QuoteBookmark.
            byte[] data = Convert.FromBase64String(ProbeKeyString);

            Dictionary<string, string> dictionary = BuilderSetSymbolDictionary.PublishGroup(System.Text.Encoding.UTF8.GetString(data));

            // Email becomes null when the key is absent.
            bool hasKey = dictionary.TryGetValue("email", out Email);

            string skuKey;

            if (dictionary.TryGetValue("skuKeyString", out skuKey))
            {
                // When the stored SKU and the SKU in the text pass EditorStack.PublishGroup, the
                // method returns before ProductType is read.
                if (EditorStack.PublishGroup(SkuKey ?? "", skuKey ?? ""))
                {
                    return;
                }
            }

            string enumStr = string.Empty;

            if (dictionary.TryGetValue("productTypeString", out enumStr))
            {
                // A value that fails to parse sets ProductType to the enum's default; numeric
                // strings are also accepted.
                Enum.TryParse<LicenseStatusMode>(enumStr, out ProductType);
            }

        }

        public string QuoteBookmark()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // String.Empty + 1 gives "1". The key names here include the trailing "=", unlike
            // those in CloseComponent.
            sb.AppendLine(BookmarkType.PublishGroup("version=", String.Empty + 1));
            sb.AppendLine(BookmarkType.PublishGroup("email=", Email));
            sb.AppendLine(BookmarkType.PublishGroup("productTypeString=", ProductType.ToString()));
            sb.AppendLine(BookmarkType.PublishGroup("skuKeyString=", SkuKey));

            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sb.ToString()));
        }

        public bool UnregisterPlugin
        {
            get
            {
                return !String.IsNullOrEmpty(SkuKey);
            }
        }

        public FunctionQueue FindAssistant()
        {
            // ProductType and Username are not copied, so the copy carries the default
            // ProductType, which Equals also compares.
            return new FunctionQueue()
            {
                PluginKey = PluginKey,
                SkuKey = SkuKey,
                LicenseKey = LicenseKey,
                Email = Email
            };
        }

        public bool Equals(FunctionQueue other)
        {
            // Username is not part of the comparison.
            if (other != null
                && PathCollection.PublishGroup(other.PluginKey, PluginKey)
                && PathCollection.PublishGroup(other.SkuKey, SkuKey)
                && other.ProductType == ProductType
                && PathCollection.PublishGroup(other.LicenseKey, LicenseKey)
                && PathCollection.PublishGroup(other.Email, Email))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public string CloseComponent()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine(BookmarkType.PublishGroup("version", String.Empty + 1));

            if (PluginKey != null)
            {
                // Any ",xx" in the plugin key is written as ",,"; static ClearMenuItem turns it
                // back.
                sb.AppendLine(BookmarkType.PublishGroup("pluginKey", PluginKey.Replace(",xx", ",,")));
            }

            sb.AppendLine(BookmarkType.PublishGroup("skuKey", SkuKey));
            sb.AppendLine(BookmarkType.PublishGroup("licenseKey", LicenseKey));
            sb.AppendLine(BookmarkType.PublishGroup("email", Email));
            sb.AppendLine(BookmarkType.PublishGroup("productType", ProductType.ToString()));

            return sb.ToString();
        }

        /// <summary>
        /// This reads text in the CloseComponent form; any missing key leaves its field null,
        /// because TryGetValue writes the default value into the out field.
        /// </summary>
        public static FunctionQueue ClearMenuItem(string someString)
        {
            var dict = BuilderSetSymbolDictionary.PublishGroup(someString);

            FunctionQueue trialKey = new FunctionQueue();

            if (dict.TryGetValue("pluginKey", out trialKey.PluginKey))
            {
                trialKey.PluginKey = trialKey.PluginKey.Replace(",,", ",xx");
            }

            dict.TryGetValue("skuKey", out trialKey.SkuKey);

            bool hasKey = dict.TryGetValue("licenseKey", out trialKey.LicenseKey);

            dict.TryGetValue("email", out trialKey.Email);

            string temp = string.Empty;

            if (dict.TryGetValue("productType", out temp))
            {
                Enum.TryParse<LicenseStatusMode>(temp, out trialKey.ProductType);
            }

            return trialKey;
        }
    }
}
