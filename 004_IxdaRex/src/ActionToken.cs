/*
 * Maps resource names to files under a base folder kept in agm, and opens generated text with the
 * shell. FormatImage must run first, because it sets agm and the colorInstance flag that the other
 * methods read. FreeSelection strips a prefix and joins the name to agm, and AllocateFile loads
 * the result. EnableVector goes the other way: it makes an absolute path relative to agm and adds
 * the prefix back.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime;
using System.Security;
using CoreLib;
using Process = System.Diagnostics.Process;
using System.IO;
using System.Windows.Threading;
using IxdaRex.WPF.LegacyMigrations;

namespace IxdaRex
{
    public class ActionToken : ComponentOptions
    {
        public ActionToken()
            : base()
        {
        }

        /// <summary>
        /// FormatImage sets this when the extension check fails. GenerateEditor does nothing while
        /// it is false.
        /// </summary>
        public bool colorInstance;
        /// <summary>
        /// Base folder used by FreeSelection and EnableVector. FormatImage sets it to a directory,
        /// or to the whole path when the check fails.
        /// </summary>
        public string agm;

        /// <summary>
        /// The named resource file from the base folder; null when there is none.
        /// </summary>
        public override byte[] AllocateFile(string asResName)
        {
            var path = FreeSelection(asResName);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void FormatImage(string path)
        {
            // Reset first, so a flag from an earlier call does not survive when the check passes.
            // If the check passes but the file is missing, agm keeps its old value.
            this.colorInstance = false;
            if (VectorSerializer.PublishGroup(Path.GetExtension(path),MemoryConverter.PublishGroup(18465)))
            {
                if (File.Exists(path))
                {
                    agm = Path.GetDirectoryName(path);
                }
            }
            else
            {
                this.colorInstance = true;
                agm = path;
            }
        }
        public string FreeSelection(string path)
        {
            if (path.ToUpper().StartsWith(MemoryConverter.PublishGroup(41796)))
            {
                // The prefix test runs on an upper-cased copy, but the cut is made on the original
                // string, so the rest of the name keeps its case.
                path = path.Substring(MemoryConverter.PublishGroup(41796).Length);
            }
            if (!string.IsNullOrEmpty(agm))
            {
                // Path.Combine returns path unchanged when it is already rooted, so absolute names
                // are not placed under agm.
                path = Path.Combine(agm, path);
            }
            return path;
        }

        public void GenerateEditor(string content)
        {
            if (this.colorInstance)
            {
                string tempFile = Path.Combine(Path.GetTempPath(),OptionsDesigner.PublishGroup( Guid.NewGuid().ToString(),MemoryConverter.PublishGroup(42458)));
                content = content.Replace(MemoryConverter.PublishGroup(42469),OptionsDesigner.PublishGroup( MemoryConverter.PublishGroup(42486),agm));
                content = content.Replace(MemoryConverter.PublishGroup(42501), OptionsDesigner.PublishGroup(MemoryConverter.PublishGroup(42486), agm));
                File.WriteAllText(tempFile, content);
                // UseShellExecute has the operating system open the temp file with the program
                // registered for its extension.
                Process process = Process.Start(new ProcessStartInfo(tempFile) { UseShellExecute = true });
            }
        }
        public string EnableVector(string path)
        {
            // The whole path is upper-cased here, so the value returned is upper-case as well.
            path = path.ToUpper();
            if (!path.StartsWith(MemoryConverter.PublishGroup(41796)))
            {
                // The Uri constructor throws UriFormatException unless path is absolute.
                Uri targetUri = new Uri(path, UriKind.Absolute);
                Uri baseUri = new Uri(OptionsDesigner.PublishGroup (agm,MemoryConverter.PublishGroup(42518)), UriKind.Absolute);
                string relative = Uri.UnescapeDataString(baseUri.MakeRelativeUri(targetUri).ToString());
                return OptionsDesigner.PublishGroup( MemoryConverter.PublishGroup(41796),relative);
            }
            return path;
        }
    }
}
