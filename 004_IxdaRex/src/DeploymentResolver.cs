namespace IxdaRex
{
    using System;
    using System.IO;
    using System.Reflection;

    using CoreLib;
    using Assembly = System.Reflection.Assembly;

    using Seldevel.Common;

    /// <summary>
    ///   Uniquely identify a PC, based upon the hardware in the PC itself
    /// </summary>
    public class DeploymentResolver : TreeNodeConverter
    {
        /// machineId
        private static readonly Lazy<string> machineId =
            new Lazy<string>(() => StoreList.GetMachineId());
    
        /// aboutInfo
        private readonly ConditionEditor aboutInfo;

        /// appDataFolder
        private readonly string appDataFolder;

        /// productOS
        private readonly ProductOS productOS;

        /// platform
        private readonly DialogEditor platform;

        /// <summary>
        ///   Initializes a new instance of the <see cref="DeploymentResolver" /> class.
        /// </summary>
        public DeploymentResolver()
        {
            this.appDataFolder = DataPaths.GetLocalDataPath(DataPaths.SelectionType.Auto);
            this.aboutInfo = new ConditionEditor("Compiled at ", Version, GetBuildDate());
            this.productOS = ProductOS.Windows;
            this.platform = DialogEditor.PP2;
        }

        /// <summary>
        ///   Gets the about information
        /// </summary>
        public ConditionEditor AboutInfo { get => this.aboutInfo; }

        /// <summary>
        ///   Gets the application data folder
        /// </summary>
        public string AppDataFolder { get => this.appDataFolder; }

        /// <summary>
        ///   Gets the operating system of the product
        /// </summary>
        public ProductOS ProductOS { get => this.productOS; }

        /// <summary>
        ///   Gets the platform
        /// </summary>
        public DialogEditor PP2Platform { get => this.platform; }

        /// <summary>
        ///   Generates a UUID from a hash of several of the computers fundamental properties
        /// </summary>
        public string MachineId
        {
            get
            {
                // Computed once per process on first read, thread-safely; later hardware or name
                // changes are not seen until restart.
                return machineId.Value;
            }
        }

        /// <summary>
        ///   Gets the machine name
        /// </summary>
        public string MachineName
        {
            get
            {
                return Environment.MachineName;
            }
        }

        /// <summary>
        ///   Gets the user name
        /// </summary>
        public string UserName
        {
            get
            {
                return Environment.UserName;
            }
        }

        /// <summary>
        ///   The product's machine ID, machine name and user name, as the engine reads them
        /// </summary>
        string TreeNodeConverter.NavigateControl => this.MachineId;

        string TreeNodeConverter.PublishGroup => this.MachineName;

        string TreeNodeConverter.QuoteDrive => this.UserName;

        /// <summary>
        ///   What stands between two switches in the command-line help
        /// </summary>
        public const string FindXmlFile = " -";

        /// <summary>
        /// Gets the build date from the calling assembly's header
        /// </summary>
        public static DateTime GetBuildDate()
        {
            DateTime quoted = DateTime.Now;

            try
            {
                // GetCallingAssembly names the assembly of the method calling GetBuildDate, which
                // need not be the entry assembly.
                string filePath = Assembly.GetCallingAssembly().Location;

                const int fileHeaderBufferSize = 2048;

                byte[] fileHeaderBuffer = new byte[fileHeaderBufferSize];

                using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // A short read leaves the rest of the buffer zero; an offset beyond the 2048
                    // bytes makes BitConverter throw and the date falls back to now.
                    int resultCode = fileStream.Read(fileHeaderBuffer, 0, fileHeaderBufferSize);
                }

                // Offset 60 of the DOS header holds the file offset of the PE signature; the COFF
                // TimeDateStamp lies 8 bytes later, after the 4-byte signature, 2-byte Machine and
                // 2-byte section count.
                int peSignatureOffset = BitConverter.ToInt32(fileHeaderBuffer, 60);

                int secondsSince1970 = BitConverter.ToInt32(fileHeaderBuffer, peSignatureOffset + 8);

                quoted = new DateTime(1970, 1, 1, 0, 0, 0);
                quoted = quoted.AddSeconds(secondsSince1970);
                // Only whole hours of the UTC offset are added, so a +05:30 zone shifts by 5
                // hours.
                quoted = quoted.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(quoted).Hours);
            }
            catch (Exception)
            {
                quoted = DateTime.Now;
            }

            return quoted;
        }

        /// <summary>
        ///   Gets the version of the entry assembly.
        /// </summary>
        public static string Version
        {
            get
            {
                // This is the process's entry assembly, which may differ from the assembly whose
                // build date is reported.
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }
    }
}
