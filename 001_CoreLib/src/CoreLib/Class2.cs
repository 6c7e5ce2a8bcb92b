using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.IO.Compression;

namespace CoreLib
{
    /// <summary>
    /// use this to workaround the UTF8 resource file zipping issue
    /// </summary>
    class FileHelper : UTF8Encoding
    {
        /// <summary>
        /// Encoding handed to zip creation so that entry names are rewritten before they become
        /// bytes.
        /// </summary>
        public FileHelper()
        {
        }

        /// <summary>
        /// Replaces one separator string with another in every string it encodes, entry names
        /// included.
        /// </summary>
        public override byte[] GetBytes(string s)
        {
            s = s.Replace(ViewTree.PublishGroup(4687), ViewTree.PublishGroup(5286));
            return base.GetBytes(s);
        }

    }
    /// <summary>
    /// Builds bundle files from folders: it writes the hash index, zips the folder and wraps the
    /// zip.
    /// </summary>
    public class AssemblyDictionary
    {
        /// <summary>
        /// This one is resource file signature, used to be sure we're compatible with the resource file. 
        /// Note: do NOT change this line and DO NOT use the same in your plugin, 
        /// otherwise most seldevel plugins will throw an exception when loading.
        /// </summary>
        public const string msResSignature = "Maybe it was a lighting storm, static from the rug, or just too late at night to be working.";

        /// <summary>
        /// This one is the file that lists all the files in the resource file along with their hashes
        /// </summary>
        public const string msResHash = "Signature.txt";

        /// <summary>
        /// the root directory of the resource file
        /// </summary>
        public static string rootNode = ViewTree.PublishGroup(5560);
        /// <summary>
        /// the prefix to be added at the beginning of each file 
        /// </summary>
        public static string nameAvailable = PackageScope.colorInstance;
        /// <summary>
        /// the first reference is the directory containing the files for the resource, the second one is the resource file to be generated
        /// </summary>
        /// <param name="path"></param>
        /// <param name="outputFile"></param>
        public static void PublishGroup(string path, string outputFile)
        {
            // The hash index is written into the folder first, so the zip created below contains
            // it.
            FindXmlFile(path);
            File.Delete(outputFile);
            // Zips into a uniquely named temp file, then converts that into the output, then
            // deletes the temp file.
            string temp = Path.Combine(Path.GetTempPath(), BookmarkType.PublishGroup(Guid.NewGuid().ToString(), ViewTree.PublishGroup(5468)));
            // false leaves out the base directory, so entry names are relative to path and match
            // the index names.
            System.IO.Compression.ZipFile.CreateFromDirectory(path, temp, CompressionLevel.Optimal, false, new FileHelper());
            Utils.BuilderEditorSymbolDictionary.NavigateControl(temp, outputFile, ViewTree.PublishGroup(4938));
            File.Delete(temp);
        }
        /// <summary>
        /// rewrites the text files of the given kinds as UTF-8, reporting those whose bytes change
        /// </summary>
        /// <param name="path"></param>
        private static void QuoteDrive(string path)
        {
            // Reads each chosen file as text and writes it back as UTF-8, so the file may change
            // on disk.
            var files = Directory.EnumerateFiles(path, ViewTree.PublishGroup(5477), SearchOption.AllDirectories);
            var newFiles = new List<string>();

            foreach (var file in files)
            {
                string f = file;
                string sExt = Path.GetExtension(f);
                if (!sExt.Equals(ViewTree.PublishGroup(5480)) &&
                    !sExt.Equals(ViewTree.PublishGroup(5491)) &&
                    !sExt.Equals(ViewTree.PublishGroup(5500)) &&
                    !sExt.Equals(ViewTree.PublishGroup(5507)))
                    continue;

                var text = File.ReadAllText(f);
                var bytes = File.ReadAllBytes(f);
                var utf8bytes = Encoding.UTF8.GetBytes(text);

                if (!bytes.SequenceEqual(utf8bytes))
                {
                    Console.WriteLine(BookmarkType.PublishGroup(ViewTree.PublishGroup(5520), f));
                }
                File.WriteAllText(f, text, Encoding.UTF8);
            }
        }


              
         

        /// <summary>
        /// Adds the files of path and then recurses into subfolders; cutLen strips the root so that
        /// names are relative.
        /// </summary>
        private static void NavigateControl(string path, ZipOutputStream zip, int cutLen)
        {
            string[] filenames = Directory.GetFiles(path);
            foreach (string f in filenames)
            {
                var info = new FileInfo(f);
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(f.Substring(cutLen)));
                entry.DateTime = info.LastWriteTime;
                // The size is set up front from FileInfo; a file that grows while being copied
                // would no longer match it.
                entry.Size = info.Length;

                zip.PutNextEntry(entry);

                byte[] buffer = new byte[4096];
                using (FileStream stream = File.OpenRead(f))
                {
                    StreamUtils.Copy(stream, zip, buffer);
                }
                zip.CloseEntry();
            }
            string[] directories = Directory.GetDirectories(path);
            foreach (string d in directories)
            {
                NavigateControl(d, zip, cutLen);
            }
        }
        /// <summary>
        /// reading a resource folder and generating the resource file in an array byte
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static byte[] AllocateFile(string path, bool zipIt = true)
        {
            // The index is regenerated only while the prefix is set, so otherwise any index file
            // already in the folder is zipped as it stands.
            if (nameAvailable != null)
                FindXmlFile(path);
            MemoryStream ms = new MemoryStream();
            ZipConstants.DefaultCodePage = System.Text.Encoding.UTF8.CodePage; // so UTF-8 file names are supported
            // The true argument makes FastZip recurse into subfolders.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(ms, path, true, null, PackageScope.colorInstance);
            byte[] texZipArray = ms.ToArray();
            // The index file is removed after zipping, so the source folder is left without it.
            File.Delete(Path.Combine(path, ViewTree.PublishGroup(5240)));
            if (zipIt)
                return Utils.BuilderEditorSymbolDictionary.AllocateFile(texZipArray, ViewTree.PublishGroup(4938));
            else
                return texZipArray;
        }

        // each line contains a file name and hash in base 64 string format separated by an = character
        private static void FindXmlFile(string path)
        {
            // The trailing separator makes MakeRelativeUri give names relative to the folder;
            // without it the folder name would be included.
            Uri root = new Uri(BookmarkType.PublishGroup(path, Path.DirectorySeparatorChar.ToString()), UriKind.Absolute);
            string sTxtFile = Path.Combine(path, ViewTree.PublishGroup(5240));
            File.Delete(sTxtFile);
            var files = Directory.EnumerateFiles(path, ViewTree.PublishGroup(5477), SearchOption.AllDirectories);
            var newFiles = new List<string>();

            foreach (var file in files)
            {
                Uri current = new Uri(file, UriKind.Absolute);
                // Relative URIs use '/' and percent-escape characters such as spaces, so the
                // name is unescaped before it is used.
                string relPathName = Uri.UnescapeDataString(root.MakeRelativeUri(current).ToString());
                // Each file is hashed with nameAvailable, so the same value has to be used when
                // the bundle is verified.
                string sHash = Utils.CommandTypeSymbolDictionary.QuoteDrive(File.ReadAllBytes(file), nameAvailable);
                string asPlatformRelPathName = relPathName.Replace(ViewTree.PublishGroup(4687), ViewTree.PublishGroup(5286));
                newFiles.Add(ProcessInfo.PublishGroup(relPathName, ViewTree.PublishGroup(5557), sHash));
            }
            File.WriteAllLines(sTxtFile, newFiles.ToArray());

        }


    }


}
