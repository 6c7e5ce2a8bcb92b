using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security;
using Jint;

namespace CoreLib
{
    /// <summary>
    /// Structure used to properties
    /// </summary>
    public class PackageSet
    {
        public int X;

        public int Y;

        public int Width;

        public int Height;

        /// <summary>
        /// Control node
        /// </summary>
        public NodeContext TreeNode;

        /// <summary>
        /// Property category
        /// </summary>
        public string Category;

        /// <summary>
        /// Property type
        /// </summary>
        public int Type;
    }

    /// <summary>
    /// Use this class for exchange items between Designer and PropertyBrowser
    /// </summary>
    public class BuilderQueue : EventArgs
    {
        /// <summary>
        /// Control name cannot be null or empty ("")
        /// </summary>
        public string QuackName;
        /// <summary>
        /// A list of propertyBrowser cannot be empty if the call do not comes from a JavaScript
        /// </summary>
        public List<PackageSet> Properties;
        /// <summary>
        /// Quackname identifies the class which originated the call
        /// </summary>
        public string QuackClass;
    }
    /// <summary>
    /// Use this class for notify DOM changes BEFORE the change
    /// </summary>
    public class SelectionTree : EventArgs
    {

        /// <summary>
        /// keyname can be "title", "body", "event", "object" or event name
        /// </summary>
        public string KeyName;
        /// <summary>
        /// new key value
        /// </summary>
        public byte[] VariantKeyValue;
    }
    /// <summary>
    /// Use this class for notify DOM changes AFTER the change
    /// </summary>
    public class DomainDesigner : EventArgs
    {
        /// <summary>
        /// key id
        /// </summary>
        public string keyId;

        /// <summary>
        /// content to use instead of the resource
        /// </summary>
        public byte[] keyName;
        /// <summary>
        /// key value forcefully from url
        /// </summary>
        public bool fromUrl;
        /// <summary>
        /// the folder of the program whose files are read from disk rather than from a resource file
        /// </summary>
        public string FilePath;
    }

    /// <summary>
    /// abstract class for browser script
    /// will add more abstract from the jint base as we need within the components, for some class extension bindings
    /// does like scripts to properties within the components and their methods
    /// </summary>
    public abstract class ComponentOptions
    {

        /// <summary>
        /// bundle protocol identifier
        /// </summary>
        public const string BundleProtocol = "BUNDLE://";
        /// <summary>
        /// extension protocol identifier
        /// </summary>
        public const string ExtensionProtocol = "extension://";
        /// <summary>
        /// base64 embedded image
        /// </summary>
        public const string Base64EmbeddedImage = "data:image/png;base64,";

        /// <summary>
        /// key to resource file
        /// </summary>
        protected Dictionary<string, ToolboxDesigner> ResFileIndex = new Dictionary<string, ToolboxDesigner>();

        /// <summary>
        /// can be used to notify changes before the changes.
        /// </summary>
        public event EventHandler<BuilderQueue> OnComponentListChanged;
        /// <summary>
        /// notification of changes before they happens
        /// </summary>
        public event EventHandler<SelectionTree> OnChange;
        /// <summary>
        /// can be used to notify changes after the changes
        /// </summary>
        public event EventHandler<DomainDesigner> OnAfterChange;

        /// <summary>
        /// loads the content of the named resource file, null if there is none
        /// </summary>
        /// <param name="asResName"></param>
        public abstract byte[] AllocateFile(string asResName);

        private bool verifyRes = true;

        /// <summary>
        /// invoke an event in UI
        /// </summary>
        /// <param name="class_name"></param>
        /// <param name="properties"></param>
        /// <param name="ScriptName"></param>
        public virtual void PublishGroup(string class_name, List<PackageSet> properties, string ScriptName)
        {
            EventHandler<BuilderQueue> handler = OnComponentListChanged;
            if (handler != null)
            {
                handler(this, new BuilderQueue() { QuackClass = class_name, Properties = properties, QuackName = ScriptName });
            }
        }
        /// <summary>
        /// verifies if an change is allowed.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void QuoteDrive(SelectionTree e)
        {
            var handler = OnChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// notifies after change
        /// </summary>
        /// <param name="e"></param>
        protected virtual void NavigateControl(DomainDesigner e)
        {
            var handler = OnAfterChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>
        /// method for clearing resource references to make sure the html garbage collection can occur at the end
        /// </summary>
        public void FindAssistant()
        {
            ResFileIndex.Clear();
        }
        /// <summary>
        /// returns the portion of the path as the resource name if passed a resource URL, otherwise simply returns aFilename
        /// </summary>
        /// <param name="InsertControl"></param>
        public string CloseComponent(string InsertControl)
        {
            string asResName = string.Empty;
            if (InsertControl.ToUpper().StartsWith(ViewTree.PublishGroup(5267)))
            {
                InsertControl = InsertControl.Substring(ViewTree.PublishGroup(5267).Length);
                // extract resource anem
                int iSlash = InsertControl.IndexOf('/');
                // A leading '/' gives index 0 and falls through, so the whole remainder becomes
                // the name.
                if (iSlash > 0)
                {
                    asResName = InsertControl.Substring(0, iSlash);
                }
                else
                    asResName = InsertControl;
            }
            else if (System.IO.File.Exists(InsertControl))
            {
                asResName = System.IO.Path.GetFileNameWithoutExtension(InsertControl);
            }
            return asResName.ToLower();
        }
        /// <summary>
        /// return null if the a difference is not found or a resource file is not corresponding to the asURL
        /// </summary>
        /// <param name="cAz"></param>
        public ToolboxDesigner ClearMenuItem(string cAz)
        {
            string asResName = CloseComponent(cAz);
            ToolboxDesigner ResFile = null;
            if (!ResFileIndex.TryGetValue(asResName, out ResFile)) // try it in the index
            {
                // not present in index, open the very resource
                byte[] ba = AllocateFile(asResName);
               
                if (ba == null)
                {
                    return null;
                }

                // The bundle is cached only after it has loaded; a failed load throws and caches
                // nothing.
                ResFile = new ToolboxDesigner(asResName, ba, verifyRes);
                ResFileIndex.Add(asResName, ResFile); // add it so it can be used later
            }
            return ResFile; // found it forure
        }
        /// <summary>
        /// loads a URL into file and returns the content
        /// </summary>
        /// <param name="asURL"></param>
        public byte[] SearchBookmark(string asURL)
        {
            // basically identifies the resource file name to get the res file then grab the content from it
            var res = this.ClearMenuItem(asURL);
            var content = res.QuoteBookmark(asURL);
            // An empty resource is treated the same as a missing one.
            if (content == null || content.Length == 0)
                throw new FormResolver(BookmarkType.PublishGroup(ViewTree.PublishGroup(6104), asURL));

            return content;
        }
        /// <summary>
        /// Loads a content from a byte array either from an stream or a internal manager
        /// </summary>
        /// <param name="asURL"></param>
        /// <returns>byte array can be null.</returns>
        public virtual byte[] FindXmlFile(string asURL)
        {
            // A listener can supply the content by setting fromUrl, which skips the bundle lookup
            // entirely.
            if (OnAfterChange != null)
            {
                DomainDesigner e = new DomainDesigner();
                e.keyId = asURL;
                e.fromUrl = false;
                OnAfterChange(this, e);
                if (e.fromUrl)
                    return e.keyName;
                // A file under the folder a listener names is read from the program's folder.
                if (!string.IsNullOrEmpty(e.FilePath) && asURL.StartsWith(e.FilePath, StringComparison.OrdinalIgnoreCase))
                    return System.IO.File.ReadAllBytes(System.IO.Path.Combine(AppContext.BaseDirectory, asURL));
            }
            return  SearchBookmark(asURL);
        }
        /// <summary>
        /// identifies the URL with bundle protocol and gets the actual file name to invoke the LoadBitmap or LoadText method 
        /// </summary>
        /// <param name="asURL"></param>
        public string IncreasePlugin(string asURL)
        {
            var bytes = FindXmlFile(asURL);
            if (bytes == null)
                throw new FormResolver(BookmarkType.PublishGroup(ViewTree.PublishGroup(6104), asURL));

            var text = System.Text.Encoding.UTF8.GetString(bytes);

            // Strips BOM and zero-width space characters at both ends, so a file saved with a BOM
            // still compares cleanly.
            return text.Trim('\ufeff', '\u200b'); ;
        }
        /// <summary>
        /// defines map
        /// </summary>
        public string ResolveBitmap(string asURL, Dictionary<string, object> namesCount)
        {
            string LoadText = IncreasePlugin(asURL);
            

            DriveStream drive = new DriveStream(false);
            return drive.CloseComponent(asURL, LoadText, namesCount, this);
        }

        /// <summary>
        /// gets the width and height from a canvas style icon definition
        /// </summary>
        /// <param name="baseName"></param>
        /// <param name="points"></param>
        /// <param name="asContent"></param>
        public void ClearIcon(string baseName, out int points, out int asContent)
        {
            string content = IncreasePlugin(ProcessInfo.PublishGroup(ViewTree.PublishGroup(6155), baseName, ViewTree.PublishGroup(6174)));
            // Splitting on '\n' alone leaves '\r' on the end of each line.
            var lines = content.Split('\n');
            points = 0;
            asContent = 0;
            foreach (var l in lines)
            {
                if (l.StartsWith(ViewTree.PublishGroup(6201)))
                {
                    points = ClearBoundary(l);
                }
                else if (l.StartsWith(ViewTree.PublishGroup(6212)))
                {
                    asContent = ClearBoundary(l);
                }
            }

        }
        /// <summary>
        /// used in the ClearIcon method
        /// </summary>
        /// <param name="asLine"></param>
        private int ClearBoundary(string asLine)
        {
            int result = 0;
            int colonPos = asLine.IndexOf('=');
            if (colonPos >= 0)
            {
                int.TryParse(asLine.Substring(colonPos + 1), out result);
            }

            return result;
        } // ClearBoundary
            
    }

    public class MenuToken : EventArgs
    {
        public string QuackName;
    }
}
