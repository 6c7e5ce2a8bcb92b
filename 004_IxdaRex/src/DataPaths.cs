/*
 * Resolves data folders under a fixed "IxdaRex 5" subfolder of local, machine-wide or roaming
 * application data, choosing between the current user and all users by whether the process counts
 * as a service. GetLocalDataPath ensures the chosen folder exists, but only on its first call.
 * GetLogFilePath and GetDataPath build on it, and GetDataPath prefers a path stored through
 * SetAssemblyLoadPath. MoveContentsTo merges one directory tree into another without overwriting
 * files.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace IxdaRex
{
    public static class DataPaths
    {
        public const string ProductFolderName = "IxdaRex 5";
        public const string LogFileName = "App.log";

        /// <summary>
        /// Set by the first GetLocalDataPath call, whatever selection it used. Every later call
        /// skips the existence check and creation, so a different folder resolved later is returned
        /// without being created.
        /// </summary>
        private static bool done = false;

        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
        /// <summary>
        /// True when the current identity is SYSTEM or the process is not user-interactive. The two
        /// checks are OR-ed, so either one alone is enough.
        /// </summary>
        public static bool IsService
        {
            get
            {
                bool userIsSystem = false;

                using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
                {
                    userIsSystem |= wi.IsSystem;
                }

                userIsSystem |= !Environment.UserInteractive;

                return userIsSystem;
            }
        }

        public enum SelectionType
        {
            /// <summary>
            /// Default auto select between <see cref="Other"/> and <see cref="AllUsers"/> based on if we are a service or not
            /// </summary>
            Auto,

            /// <summary>
            /// Access for the current user only. This is the default save location for non-service instances.
            /// </summary>
            Other,

            /// <summary>
            /// Access from all users. This is the default save location for services.
            /// </summary>
            AllUsers,

            /// <summary>
            /// The user's application data, which a service install moves to <see cref="ProgramData"/>.
            /// </summary>
            AppData,

            /// <summary>
            /// The machine's application data, shared by all users.
            /// </summary>
            ProgramData,

            /// <summary>
            /// The user's local application data.
            /// </summary>
            Local,

            /// <summary>
            /// The data of the running mode, selected like <see cref="Auto"/>.
            /// </summary>
            GroupMode
        }

        public static string GetLocalDataPath(SelectionType selectionType = SelectionType.Auto)
        {
            string localDataPath;

            // CommonApplicationData is used when IsService is true and LocalApplicationData
            // otherwise, each with the product subfolder appended.
            if (selectionType == SelectionType.Auto || selectionType == SelectionType.GroupMode)
            {
                localDataPath = IsService ? GetAllUsersDataPath() : GetCurrentUserDataPath();
            }
            else
            {
                // Only AllUsers and ProgramData give the machine-wide folder. Other, AppData and
                // Local all give the user's LocalApplicationData path, so AppData here is not the
                // roaming folder, which only GetRoamingDataPath returns.
                localDataPath = selectionType == SelectionType.AllUsers || selectionType == SelectionType.ProgramData ? GetAllUsersDataPath() : GetCurrentUserDataPath();
            }

            if (!done)
            {
                if (!Directory.Exists(localDataPath))
                {
                    var di = Directory.CreateDirectory(localDataPath);
                }
                done = true;
            }

            return localDataPath;
        }

        private static string GetCurrentUserDataPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IxdaRex 5");
        }

        private static string GetAllUsersDataPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "IxdaRex 5");
        }

        public static string GetLogFilePath(SelectionType selectionType = SelectionType.Auto)
        {
            // Gives <data folder>\Assets\App.log. Only the data folder itself may be created by
            // GetLocalDataPath; the Assets subfolder is not created here.
            return Path.Combine(GetLocalDataPath(selectionType), "Assets", "App.log");
        }

        private static string assemblyLoadPath = null;
        /// <summary>
        /// Returns the stored path when it is non-empty, otherwise falls back to GetLocalDataPath.
        /// resetValue bypasses the stored path for this call only and leaves it set.
        /// </summary>
        public static string GetDataPath(SelectionType selectionType = SelectionType.Auto, bool resetValue = false)
        {
            if (resetValue || string.IsNullOrEmpty(assemblyLoadPath))
            {
                return GetLocalDataPath(selectionType);
            }

            return assemblyLoadPath;
        }

        public static string GetRoamingDataPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "IxdaRex 5");
        }

        public static void SetAssemblyLoadPath(string directory)
        {
            assemblyLoadPath = directory;
        }

        public static string GetAssemblyLoadPath()
        {
            return assemblyLoadPath;
        }

        /// <summary>
        /// A file moves only when no file of the same name exists at the target, so clashing files
        /// stay in the source tree. No source folder is deleted afterwards.
        /// </summary>
        public static void MoveContentsTo(this DirectoryInfo sourceDirectory, DirectoryInfo destinationDirectory)
        {
            var filesToMove = sourceDirectory.GetFiles();
            foreach (var sourceFile in filesToMove)
            {
                var destinationFileName = Path.Combine(destinationDirectory.FullName, sourceFile.Name);
                if (!File.Exists(destinationFileName))
                {
                    sourceFile.MoveTo(destinationFileName);
                }
            }

            // Keys are lower-cased so source folders match case-insensitively. For example, source
            // "Logs" reuses an existing "logs" rather than creating a second folder, while
            // unmatched names are created with the source spelling before recursing.
            var destinationDirectories = destinationDirectory.GetDirectories()
                                                                .ToDictionary(d => d.Name.ToLowerInvariant(), d => d);
            var recursiveDirs = sourceDirectory.GetDirectories("*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < recursiveDirs.Length; i++)
            {
                var subDir = recursiveDirs[i];
                DirectoryInfo destinationSubDirectory;
                if (!destinationDirectories.ContainsKey(subDir.Name.ToLowerInvariant()))
                {
                    destinationSubDirectory = destinationDirectory.CreateSubdirectory(subDir.Name);
                }
                else
                {
                    destinationSubDirectory = destinationDirectories[subDir.Name.ToLowerInvariant()];
                }
                MoveContentsTo(subDir, destinationSubDirectory);
            }
        }
    }
}
