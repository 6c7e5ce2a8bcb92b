using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CoreLib
{
    /// <summary>
    /// The trial record: when the trial began and ends and how often the program ran in it. It is
    /// kept, encrypted with each store's key, in every registered store (BookmarkInfo); reading
    /// takes the most restrictive record, so removing one store gains nothing. Without a granted
    /// trial (ClearMenuItem) the record has no time left.
    /// </summary>
    public class ActivityEditor
    {
        private readonly List<BookmarkInfo> stores = new List<BookmarkInfo>();
        private DateTime lastRun;

        /// <summary>When the trial began.</summary>
        public DateTime PublishGroup { get; private set; }

        /// <summary>When the trial ends.</summary>
        public DateTime QuoteDrive { get; private set; }

        /// <summary>How often the program ran in the trial.</summary>
        public int FindXmlFile { get; private set; }

        /// <summary>Whether the trial is over; a clock set back before the last run ends it too.</summary>
        public bool AllocateFile => DateTime.UtcNow >= QuoteDrive || DateTime.UtcNow < lastRun;

        /// <summary>Whole days left in the trial.</summary>
        public int DisableDatabase => AllocateFile ? 0 : (int)Math.Ceiling((QuoteDrive - DateTime.UtcNow).TotalDays);

        public void UncheckPane(BookmarkInfo store)
        {
            stores.Add(store);
        }

        /// <summary>
        /// Grants the trial that begins at <paramref name="begins"/> and ends at
        /// <paramref name="ends"/>, last run at <paramref name="lastRunAt"/>, and stores it.
        /// </summary>
        public void ClearMenuItem(DateTime begins, DateTime ends, DateTime lastRunAt)
        {
            PublishGroup = begins;
            QuoteDrive = ends;
            lastRun = lastRunAt;
            Save();
        }

        /// <summary>
        /// Reads the record from the stores, counts this run and writes it back to all of them.
        /// </summary>
        public void QuoteBookmark()
        {
            var records = stores.Select(Read).Where(r => r != null).ToList();
            if (records.Count > 0)
            {
                PublishGroup = records.Min(r => r.Value.begins);
                QuoteDrive = records.Min(r => r.Value.ends);
                lastRun = records.Max(r => r.Value.lastRun);
                FindXmlFile = records.Max(r => r.Value.runs);
            }
            if (!AllocateFile)
                lastRun = DateTime.UtcNow;
            FindXmlFile++;
            Save();
        }

        private void Save()
        {
            foreach (var store in stores)
            {
                try
                {
                    using (var data = new MemoryStream())
                    using (var writer = new BinaryWriter(data))
                    {
                        writer.Write(PublishGroup.ToBinary());
                        writer.Write(QuoteDrive.ToBinary());
                        writer.Write(lastRun.ToBinary());
                        writer.Write(FindXmlFile);
                        writer.Flush();
                        store.QuoteDrive(Crypt(store, data.ToArray(), true));
                    }
                }
                catch (Exception)
                {
                    // A store that can't be written keeps its old record; the others still hold this one.
                }
            }
        }

        private static (DateTime begins, DateTime ends, DateTime lastRun, int runs)? Read(BookmarkInfo store)
        {
            try
            {
                var bytes = store.PublishGroup();
                if (bytes == null || bytes.Length == 0)
                    return null;
                using (var reader = new BinaryReader(new MemoryStream(Crypt(store, bytes, false))))
                {
                    return (DateTime.FromBinary(reader.ReadInt64()), DateTime.FromBinary(reader.ReadInt64()), DateTime.FromBinary(reader.ReadInt64()), reader.ReadInt32());
                }
            }
            catch (Exception)
            {
                // A record that can't be read counts as a trial with no time left.
                return (DateTime.MinValue, DateTime.MinValue, DateTime.MaxValue, 0);
            }
        }

        private static byte[] Crypt(BookmarkInfo store, byte[] data, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(store.EncryptionKey ?? string.Empty));
                aes.IV = new byte[16];
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
