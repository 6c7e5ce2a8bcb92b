using System;
using System.IO;

namespace CoreLib
{
    /// <summary>
    /// Watches a folder and reloads its content whenever a file in it changes.
    /// </summary>
    public class SymbolDictionary : IDisposable
    {
        private string _path;
        private string _name;
        private FileSystemWatcher _watcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolDictionary"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="path">The watched path.</param>
        public SymbolDictionary(string name, string path)
        {
            _path = path;
            _name = name;
            // Raising is enabled before subdirectory inclusion is set, so a change arriving in
            // between may be missed for nested folders.
            _watcher = new FileSystemWatcher(path);
            _watcher.Path = path;
            _watcher.EnableRaisingEvents = true;
            _watcher.IncludeSubdirectories = true;
            _watcher.Changed += OnChanged;
        }

        /// <summary>
        /// Raised with the reloaded content after a change.
        /// </summary>
        public event Action<ToolboxDesigner> Reloaded;

        /// <summary>
        /// Loads the content of the watched path.
        /// </summary>
        /// <returns>ToolboxDesigner.</returns>
        public ToolboxDesigner Load()
        {
            // Every change event reloads the whole path, and one save can fire several Changed
            // events, each causing a full reload.
            byte[] data = AssemblyDictionary.AllocateFile(_path, true);
            return new ToolboxDesigner(_name, data, false);
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread pool thread, not the caller's thread; handlers must marshal
            // to a UI thread themselves.
            Reloaded?.Invoke(Load());
        }

        /// <summary>
        /// Stops watching and releases the watcher.
        /// </summary>
        public void Dispose()
        {
            if (_watcher == null)
            {
                return;
            }

            _watcher.EnableRaisingEvents = false;
            _watcher.Changed -= OnChanged;
            _watcher.Dispose();
            _watcher = null;
        }
    }
}
