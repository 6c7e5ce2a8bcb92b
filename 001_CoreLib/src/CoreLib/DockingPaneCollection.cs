using System;
using Seldevel.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    /// <summary>
    /// Wraps a license key and breaks it up to component
    /// parts used in calculations.
    /// </summary>
    public class DockingPaneCollection
    {
        public enum MemoryResolver
        {
            Valid = 0,
            InvalidLength,
            InvalidFormat,
            InvalidChecksum,
        }
        public enum DialogConverter : byte
        {
            colorInstance = 0,
            nextAddress,
            rootNode,
            nameAvailable,
            queryHandle,
            /// <summary>
            /// The values fall into separate groups starting at 0, 100, 150, 200 and 255. Each
            /// value is stored in a single byte of the key.
            /// </summary>
            versionHeader = 100,
            lastNode,
            previousFont,
            namesCount,
            userDataCollection,
            keywordsDisposed,
            previousQuery = 150,
            dataID = 200,
            lockDisposed = 255,
        }

        [Flags]
        public enum CommandToken : byte
        {
            colorInstance = 6,
            nextAddress = 1,
            rootNode = 3,
            nameAvailable = 100,
            queryHandle = 101,
            versionHeader = 102,
            lastNode = 103,
            previousFont = 2,
            namesCount = 4,
            userDataCollection = 5,
            keywordsDisposed = 127,
            /// <summary>The two desktop products a key may hold, as the licence checks name them.</summary>
            Standard = nextAddress,
            Pro = previousFont,
        }

        /// <summary>
        /// These are the two keys used for the stages before and after the shared middle step.
        /// Parse applies them in reverse order.
        /// </summary>
        private const byte CENC_KEY = 0x37;
        private const byte VENC_KEY = 0x6E;

        private DockingPaneCollection() { }

        static readonly byte[] primarySeed = Encoding.ASCII.GetBytes(
            "MeldeTec.Licensing.LicenseKey"._(1));
        static readonly byte[] alternateSeed = Encoding.ASCII.GetBytes(
            "MeldeTec.Licensing.LicenseKey"._(2));
        /// <summary>
        /// Days are counted from this date in a ushort, so a key can hold at most 65535 days, about
        /// 179 years.
        /// </summary>
        static readonly DateTime epoch = new DateTime(1998, 1, 1);

        #region R E A D - O N L Y  P R O P E R T I E S
        
        public string FormattedKey { get; private set; }

        public CommandToken Product { get; private set; }
        public DialogConverter DistMethod { get; private set; }

        public ushort Days { get; private set; }
        public uint SerialNumber { get; private set; }

        public byte LicenseCount { get; private set; }
        public byte CheckSum { get; private set; }

        public bool IsValid { get { return this.Status == MemoryResolver.Valid; } }

        public DateTime? ExpirationDate
        {
            get
            {
                // For nameAvailable the issued date field holds the end date, so ExpirationDate
                // and SubscriptionEndDate return the same value.
                return DistMethod == DialogConverter.nameAvailable ? (DateTime?)IssuedDate : null;
            }
        }

        public bool IsPerpetual
        {
            get
            {
                return DistMethod == DialogConverter.previousQuery;
            }
        }
        public DateTime? SubscriptionEndDate
        {
            get
            {
                return DistMethod == DialogConverter.nameAvailable ? (DateTime?)IssuedDate : null;
            }
        }
        public DateTime? UpdatesExpirationDate
        {
            get
            {
                // Other methods get one year of updates from issue. A key issued on 2010-03-01 has
                // updates until 2011-03-01.
                return (DistMethod == DialogConverter.nameAvailable || IsPerpetual) ? null : (DateTime?)IssuedDate.AddYears(1);
            }
        }

        public MemoryResolver Status { get; private set; }

        public DateTime IssuedDate { get; private set; }
        #endregion

        public static string Generate(CommandToken product, DialogConverter distMethod, uint serialNumber, byte licenseCount, DateTime issuedDate) {

            // Dates before the epoch would give a negative day count that cannot be stored in the
            // ushort.
            if (issuedDate < epoch) {
                throw new ArgumentException(
                ActivityHelper.PublishGroup("MeldeTec.Licensing.LicenseKey"._(10), (object)epoch));
            }

            byte[] seed;
            // The product decides the seed. Parse has no product to look at, so it has to be told
            // which seed to use through useAlternateSeed.
            switch (product) {
                case CommandToken.rootNode:
                case CommandToken.colorInstance:
                case CommandToken.nextAddress:
                case CommandToken.nameAvailable:
                case CommandToken.queryHandle:
                case CommandToken.versionHeader:
                case CommandToken.lastNode:
                case CommandToken.keywordsDisposed:
                    seed = primarySeed;
                    break;
                case CommandToken.previousFont:
                case CommandToken.namesCount:
                    seed = alternateSeed;
                    break;
                default:
                    throw new ArgumentException("MeldeTec.Licensing.LicenseKey"._(11));
            }

            // Whole days since 1/1/1998
            var days = (ushort)Math.Round((issuedDate - epoch).TotalDays);

            // The layout is product(1), dist(1), days(2), serial(4), count(1), then checksum(1),
            // which makes 10 bytes. BitConverter uses machine byte order, so Parse must run on a
            // machine with the same byte order.
            var fields = new List<byte[]> { new byte[1] { (byte)product }, new byte[1] { (byte)distMethod },
                BitConverter.GetBytes(days), BitConverter.GetBytes(serialNumber), new byte[1] { licenseCount } };

            var list = fields.SelectMany(bytes => bytes).ToList();
            var cSum = PcitureScopeSymbolDictionary.SearchBookmark(list.ToArray());
            list.Add(cSum);

            var raw = list.ToArray();

            // The steps run in this order and Parse undoes them in reverse. Changing one stage
            // means changing its partner as well.
            raw = PcitureScopeSymbolDictionary.DisableDatabase(raw, seed);
            raw = PcitureScopeSymbolDictionary.FindAssistant(CENC_KEY, raw);
            raw = PcitureScopeSymbolDictionary.ClearMenuItem(raw);
            raw = PcitureScopeSymbolDictionary.FindAssistant(VENC_KEY, raw);
            raw = PcitureScopeSymbolDictionary.QuoteBookmark(raw);
            raw = PcitureScopeSymbolDictionary.UnregisterPlugin(raw, 1);

            return FormatKey(Encoding.ASCII.GetString(raw));
        }

        public static DockingPaneCollection Parse(string keyText, bool useAlternateSeed = false) {
            // Sanitize the string: uppercase and remove any characters that are not alphanumeric
            keyText = keyText == null ? string.Empty : keyText.Trim().ToUpper();

            var key = new DockingPaneCollection { };

            try {
                // Create our seed based on the encryption method we're using
                var seed = useAlternateSeed ? alternateSeed : primarySeed;

                // Unformat the Key
                var unFormattedKey = new string(keyText.Where(chr => char.IsLetterOrDigit(chr)).ToArray());
                // A key must have exactly 16 letters or digits once separators are removed. Any
                // other characters are dropped before this count.
                if (unFormattedKey.Length != 16) {
                    key.Status = MemoryResolver.InvalidLength;
                    return key;
                }
                
                // The key is formatted before the later checks, so an invalid key still has
                // FormattedKey set for display.
                key.FormattedKey = FormatKey(unFormattedKey);

                var raw = Encoding.ASCII.GetBytes(unFormattedKey);

                raw = PcitureScopeSymbolDictionary.UnregisterPlugin(raw, -1);

                raw = PcitureScopeSymbolDictionary.UncheckPane(raw);
                // The decoded result must be exactly the 10 bytes that Generate writes.
                if (raw.Length != 10) {
                    key.Status = MemoryResolver.InvalidFormat;
                    return key;
                }

                raw = PcitureScopeSymbolDictionary.CloseComponent(VENC_KEY, raw);
                raw = PcitureScopeSymbolDictionary.ClearMenuItem(raw);
                raw = PcitureScopeSymbolDictionary.CloseComponent(CENC_KEY, raw);
                raw = PcitureScopeSymbolDictionary.DisableDatabase(raw, seed);

                int offset = 0;
                key.Product = (CommandToken)raw[offset++];
                key.DistMethod = (DialogConverter)raw[offset++];
                key.Days = BitConverter.ToUInt16(raw, offset); offset += 2;
                key.SerialNumber = BitConverter.ToUInt32(raw, offset); offset += 4;
                key.LicenseCount = raw[offset++];
                key.CheckSum = raw[offset++];

                // This adds whole days only, so the time of day that Generate rounded away is
                // lost.
                key.IssuedDate = (new DateTime(1998, 1, 1)).Add(TimeSpan.FromDays(key.Days));

                // The checksum is computed over all 10 bytes, including the stored checksum byte,
                // but Generate computes it over the first 9. The two values are compared as they
                // stand.
                var checkSum = PcitureScopeSymbolDictionary.SearchBookmark(raw);
                if (key.CheckSum != checkSum) {
                    key.Status = MemoryResolver.InvalidChecksum;
                    return key;
                }

                // It passed all the tests. Validate it!
                key.Status = MemoryResolver.Valid;
            } catch (Exception) {
                key.Status = MemoryResolver.InvalidFormat;
            }

            return key;
        }

        public string StatusMessage { get {
            switch (Status) {
                case MemoryResolver.InvalidLength: return "MeldeTec.Licensing.LicenseKey"._(6);
                case MemoryResolver.InvalidFormat: return "MeldeTec.Licensing.LicenseKey"._(23);
                case MemoryResolver.InvalidChecksum: return "MeldeTec.Licensing.LicenseKey"._(24);
                // Valid and any unknown status share the same message.
                case MemoryResolver.Valid:
                default: return "MeldeTec.Licensing.LicenseKey"._(5);
            }
        } }

        private static string FormatKey(string key) {
            // The insert positions take into account the separators already added. A 16-character
            // key is split into four groups of four.
            return key.Insert(4, "MeldeTec.Licensing.LicenseKey"._(3)).Insert(9, "MeldeTec.Licensing.LicenseKey"._(3)).Insert(14, "MeldeTec.Licensing.LicenseKey"._(3));
        }
    }
}
