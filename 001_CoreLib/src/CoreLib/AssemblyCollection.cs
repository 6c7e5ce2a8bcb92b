using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;

namespace CoreLib
{
    /// <summary>
    /// exception type for resolution failure
    /// </summary>
    public class FormResolver : Exception
    {
        /// <summary>
        /// constructor for exception type for resolution failure
        /// </summary>
        public FormResolver(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// ALL RESOURCE essentially
    /// resource management for seldevel working directory
    /// </summary>
    public class ToolboxDesigner
    {
        /// <summary>
        /// Maps each relative entry name to the base64 hash read from the index entry. It is filled
        /// only when verification is on.
        /// </summary>
        private Dictionary<string, string> mFileHashs = new Dictionary<string, string>();
        public string mResBaseFolder = AssemblyDictionary.rootNode;

        /// <summary>
        /// the underlying resource file in memory, can store it for easier resource comparison
        /// </summary>
        public Dictionary<string, MemoryStream> mResFiles;
        private ZipFile mResFile;
        /// <summary>
        /// true if the resource file successfully loaded, false means all resource requests will fail
        /// </summary>
        public bool mInitialized = false;
        /// <summary>
        /// what resource file is loaded
        /// </summary>
        public string mResFileName;

        private bool mVerifyRes = true;

        /// <summary>
        /// constructor (do not even try to use it)
        /// The resource file is assumed to be loaded and the full system is functional
        /// </summary>
        public ToolboxDesigner() { }

        /// <summary>
        /// constructor, loads the resource file and make the system functional
        /// </summary>
        /// <param name="asName"></param>
        /// <param name="baFileContent"></param>
        /// <param name="bVerifyRes"></param>
        public ToolboxDesigner(string asName, byte[] baFileContent, bool bVerifyRes = true)
        {
            // Must be set before PublishGroup runs, because loading decides from it whether to
            // build the hash index.
            mVerifyRes = bVerifyRes;
            PublishGroup(asName, baFileContent);
        }

        /// <summary>
        /// load the resourece file from a given buffer, replacing the previously loaded one
        /// </summary>
        /// <param name="asName"></param>
        /// <param name="baFileContent"></param>
        public void PublishGroup(string asName, byte[] baFileContent)
        {
            try
            {
                mResFileName = asName;
                // The buffer is turned into plain zip bytes first; a null result means it could
                // not be read as a bundle.
                byte[] ba = Utils.BuilderEditorSymbolDictionary.FindXmlFile(baFileContent, ViewTree.PublishGroup(4938));
                if (ba == null)
                {
                    throw new Exception(BookmarkType.PublishGroup(ViewTree.PublishGroup(5124), mResFileName));
                }
                MemoryStream ms = new MemoryStream(ba);
                // Entry names are decoded as UTF-8; this is a process-wide SharpZipLib setting and
                // affects other zip users too.
                ZipConstants.DefaultCodePage = System.Text.Encoding.UTF8.CodePage;
                mResFile = new ZipFile(ms);
                if (mVerifyRes)
                {
                    // The index is built before mInitialized is set, so an unreadable index entry
                    // leaves the bundle uninitialised.
                    BuildResFileHashIndex(); // to make sure the resource hasn't been tampered with
                }
                mInitialized = true;
            }
            catch (Exception e)
            {
                // Every load failure is rewrapped with the bundle name, keeping the cause as the
                // inner exception.
                throw new Exception(XmlFileAttribute.PublishGroup(ViewTree.PublishGroup(5181), mResFileName, ViewTree.PublishGroup(304), e.Message), e);
            }
        }
        /// <summary>
        /// load a resource file
        /// </summary>
        /// <param name="aResFile"></param>
        public void QuoteDrive(ZipFile aResFile)
        {
            mResFile = aResFile;
            if (mVerifyRes)
            {
                BuildResFileHashIndex(); // so that we can spot if something is altered, unauthorized
            }
            mInitialized = true;
        }
        /// <summary>
        /// load the resourece file from a given stream
        /// </summary>
        /// <param name="myStream"></param>
        /// <param name="bVerifyRes"></param>
        public void NavigateControl(Stream myStream, bool bVerifyRes = true)
        {
            // Same UTF-8 name setting as PublishGroup; it has to come before the ZipFile is
            // opened.
            ZipConstants.DefaultCodePage = System.Text.Encoding.UTF8.CodePage;
            mResFile = new ZipFile(myStream);
            mVerifyRes = bVerifyRes;
            if (mVerifyRes)
            {
                BuildResFileHashIndex(); // to make sure the resource hasn't been tampered with
            }
            mInitialized = true;
        }

        /// <summary>
        /// verify that all the entries in the hash file exist in the resource file with an identical hash value
        /// </summary>
        /// <returns></returns>
        public bool AllocateFile()
        {
            // Works on a copy, so removing names while checking does not alter the index that
            // later lookups use.
            Dictionary<string, string> ResHashs = new Dictionary<string, string>(mFileHashs);
            for (int i = 0; i < mResFile.Count; i++)
            {
                ZipEntry entry = mResFile[i];
                if (entry.Name.Equals(ViewTree.PublishGroup(5240)))
                {
                    continue;
                }
                if (!ResHashs.Remove(entry.Name))
                    return false; // resource file has an entry that the hash file doesn't have
                // read the resource file
                using (MemoryStream ms = new MemoryStream())
                {
                    mResFile.GetInputStream(i).CopyTo(ms);
                    byte[] ba = ms.ToArray();
                    if (!DisableDatabase(entry.Name, ba))
                        return false; // one of the resources has been tampered with
                }
            }
            return (ResHashs.Count == 0); // hash file should be exhausted by now, otherwise resource file lacks some entries
        }

        /// <summary>
        /// Parses the index entry one line at a time as name=hash. Lines without '=', or starting
        /// with it, are skipped, and a repeated name makes Add throw.
        /// </summary>
        private void BuildResFileHashIndex()
        {
            mFileHashs.Clear();
            using (StreamReader sr = new StreamReader(UnregisterPlugin(ViewTree.PublishGroup(5240))))
            {
                string l;
                while ((l = sr.ReadLine()) != null)
                {
                    int iEqual = l.IndexOf('=');
                    if (iEqual > 0)
                    {
                        string asFilename = l.Substring(0, iEqual);
                        // Everything after the first '=' is the hash, so base64 padding characters
                        // survive the split.
                        string asHash = l.Substring(iEqual + 1);
                        mFileHashs.Add(asFilename, asHash);
                    }
                }
            }
        }
        /// <summary>
        /// False for a name that is not in the index; otherwise the stored base64 hash is checked
        /// against the content.
        /// </summary>
        private bool DisableDatabase(string asRelPathName, byte[] aFileContent)
        {
            string sHash;
            if (mFileHashs.TryGetValue(asRelPathName, out sHash))
            {
                byte[] ba = Convert.FromBase64String(sHash);
                return Utils.CommandTypeSymbolDictionary.NavigateControl(aFileContent, ba, mResBaseFolder);
            }
            else
                return false;
        }

        /// <summary>
        /// can only be invoked after the initialization is verified
        /// </summary>
        public void UncheckPane()
        {
            // Safe to call more than once; after this, UnregisterPlugin throws until a bundle is
            // loaded again.
            if (mResFile != null)
            {
                mResFile.Close();
                mResFile = null;
            }
            mInitialized = false;
        }

        /// <summary>
        /// Load the bitmap or text file data; throws if there is no such resource or it fails verification
        /// </summary>
        /// <param name="asURL"></param>
        /// <returns></returns>
        public byte[] QuoteBookmark(string asURL)
        {
            // The bundle prefix is matched case-insensitively, but the rest of the URL keeps its
            // case for the entry lookup.
            string asURLUC = asURL.ToUpper();
            string sUCBundlePrefix = ProcessInfo.PublishGroup(ViewTree.PublishGroup(5267), mResFileName.ToUpper(), ViewTree.PublishGroup(5286));
            if (asURLUC.StartsWith(sUCBundlePrefix))
            {
                asURL = asURL.Substring(sUCBundlePrefix.Length);
            }
            using (Stream resfileStream = UnregisterPlugin(asURL))
            using (MemoryStream outStream = new MemoryStream())
            {
                // Rewinds only seekable streams; the zip input stream may not support seeking.
                if (resfileStream.CanSeek) resfileStream.Position = 0;
                resfileStream.CopyTo(outStream);
                byte[] bInput = outStream.ToArray();

                // The hash is checked on the path with the prefix removed, which is also the key
                // used in the index.
                if (mVerifyRes && !DisableDatabase(asURL, bInput))
                    throw new FormResolver(BookmarkType.PublishGroup(ViewTree.PublishGroup(5289), asURL));
                return bInput;
            }
        }
        /// <summary>
        /// Load the file as stream.
        /// </summary>
        /// <param name="asURL"></param>
        /// <returns></returns>
        public Stream UnregisterPlugin(string asURL)
        {
            // Throws if no bundle is loaded or the entry is missing; this never returns null.
            if (mResFile == null)
                throw new Exception(ViewTree.PublishGroup(5354));
            ZipEntry entry = mResFile.GetEntry(asURL);
            if (entry == null)
                throw new Exception(BookmarkType.PublishGroup(ViewTree.PublishGroup(5415), asURL));
            return mResFile.GetInputStream(entry);
        }
    }
}
