/*
 * Defines plain property-bag classes, nested in one static container, that hold settings from an
 * older settings format, grouped by section. Nearly every class derives from ProjectLayout, which
 * the classes here never override or call into. Most values are nullable, so a setting that was
 * never assigned stays null rather than taking a type default such as 0 or false. Properties carry
 * DisplayName text, Obsolete markers and the MethodContext, CommandEditor and BookmarkTree
 * attributes as metadata only; nothing here reads them. The only logic is
 * Workspace.ShouldImportWorkspace and the fixed section name that TimeGraphIntervals hands to
 * UnknownSection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace IxdaRex.WPF.LegacyMigrations
{

    /// <summary>
    /// Static, so it cannot be instantiated; it only scopes the nested section classes and the
    /// PacketType enum under one name.
    /// </summary>
    public static class LegacySettingsPocos
    {
        /// <summary>
        /// dummy class to fill a multi-instance pOCO model with settings that aren't matched to any known POCO class.
        /// </summary>
        public class UnknownSection : ProjectLayout
        {
            /// <summary>
            /// There is no parameterless constructor, so every subclass, such as
            /// TimeGraphIntervals, must pass a section name to this one.
            /// </summary>
            public UnknownSection(string sectionName)
            {
                SectionName = sectionName;
            }

            public string SectionName { get; set; }
        }

        /// <summary>
        /// Items has no initializer, so it is null until something assigns a list.
        /// </summary>
        public class History : ProjectLayout
        {
            [DisplayName("Target history list")]
            public List<string> Items { get; set; }
        }

        /// <summary>
        /// Every property is nullable or a reference type, so an unassigned window or layout value
        /// stays null instead of becoming 0 or false.
        /// </summary>
        public class Position : ProjectLayout
        {
            [MethodContext]
            public int? Left { get; set; }
            
            [MethodContext]
            public int? Top { get; set; }
            
            [MethodContext]
            public int? Width { get; set; }
            
            [MethodContext]
            public int? Height { get; set; }

            [MethodContext]
            public string Maximized { get; set; }

            [MethodContext]
            public int? RoutePanelHeight { get; set; }

            [MethodContext]
            public int? ShowIntroScreen { get; set; }

            /// <summary>
            /// The Obsolete messages on this and later properties hold a sentence about what
            /// replaced the setting; the compiler warns at any code that references such a
            /// property.
            /// </summary>
            [Obsolete("Columns will need to be manually reconfigured in PP5")]
            [DisplayName("Visible columns and widths")]
            public string Columns { get; set; }
            
            [DisplayName("Show welcome screen options")]
            public int? SplashTimer { get; set; }
    
            [DisplayName("Close targets when tab closed")]
            [Obsolete("replaced with the new auto-saving features")]
            [MethodContext]
            public bool? CloseTabsWithX { get; set; }
            
            [DisplayName("Minimize instead of close")]
            public bool? MinimizeInsteadOfClose { get; set; }
            
            [DisplayName("Put icon in tool tray")]
            public bool? UseToolTray { get; set; }
        }

        /// <summary>
        /// The proxy port, username and password are all strings, so no number parsing or range
        /// check happens in this class.
        /// </summary>
        public class Internet : ProjectLayout
        {
            [Obsolete]
            [MethodContext]
            public DateTime? HideMaintReminder { get; set; }
            
            [MethodContext]
            [DisplayName("Do not check for updates")]
            [Obsolete]
            public bool? CheckForUpdates { get; set; }
            
            [DisplayName("Custom whois lookup server")]
            [Obsolete("Whois lookups are not yet supported in V5")]
            public string StandardWhoisHost { get; set; }
            
            [DisplayName("Custom Whois IP block lookup server")]
            [Obsolete("Whois lookups are not yet supported in V5")]
            public string BlockIPWhoisHost { get; set; }

            [Obsolete]
            [DisplayName("use proxy server for version checks")]
            public string ProxyServer { get; set; }
            
            [MethodContext]
            public string ProxyPort { get; set; }
            
            [MethodContext]
            public string ProxyUsername { get; set; }
            
            [MethodContext] 
            public string ProxyPassword { get; set; }
        }

        /// <summary>
        /// Holds one named configuration; Index is a plain int, so unlike the other members it
        /// reads 0 rather than null when never assigned.
        /// </summary>
        public class NamedConfiguration : ProjectLayout
        {
            public int Index { get; set; }
            
            [DisplayName("The configuration name")]
            public string Name { get; set; }
            
            [DisplayName("The configuration description")]
            public string Description { get; set; }
            
            [MethodContext]
            [DisplayName("Don't color HOP column by speed")]
            [Obsolete]
            public bool? ColorHops { get; set; }
            
            [DisplayName("Don't color graph background")]
            [MethodContext]
            [Obsolete]
            public bool? ColorGraphs { get; set; }
            
            [DisplayName("If custom bad/warning colors are set")]
            public int? BadSpeed { get; set; }
            
            [DisplayName("If custom bad/warning colors are set")]
            [MethodContext]
            [Obsolete]
            public int? WarningSpeed { get; set; }
            
            [Obsolete]
            [MethodContext]
            [DisplayName("Don't draw X for current sample")]
            public bool? GraphCurrentSample { get; set; }
            
            [DisplayName("Don't draw line for min/max range")]
            public bool? GraphMinMaxRange { get; set; }
            
            [DisplayName("Custom graph scale setting")]
            public int? GraphScale { get; set; }
            
            [DisplayName("Packet loss graph scale")]
            public int? PacketLossGraphScale { get; set; }
            
            [DisplayName("Don't graph jitter")]
            public bool? GraphJitter { get; set; }
            
            [DisplayName("Don't graph jitter")]
            public int? JitterScale { get; set; }
            
            [DisplayName("Jitter graph height")]
            public int? JitterGraphSize { get; set; }
            
            [DisplayName("Jitter \"target\" line")]
            public int? JitterTarget { get; set; }
            
            [DisplayName("Hide jitter graph if less than")]
            public int? MinGraphSizeForJitter { get; set; }

            [MethodContext]
            [Obsolete]
            public int? TimegraphTime { get; set; }
            
            /// <summary>
            /// Typed as string rather than int, so whatever text was stored is kept as is and no
            /// count is parsed here.
            /// </summary>
            [DisplayName("Focus period")]
            [BookmarkTree("focus periods in PP5 are time based")]
            public string SampleCount { get; set; }

            [Obsolete]
            [CommandEditor("route-masks")]
            [DisplayName("Route change exclusion masks")]
            public string Exclusions { get; set; }
            
            /// <summary>
            /// Uses the nested PacketType enum; as a nullable enum it stays null when unset, so it
            /// does not fall back to ptRawSockets (0).
            /// </summary>
            [DisplayName("Engine packet type")]
            public PacketType? PacketType { get; set; }
            
            [DisplayName("Use WinPcap")]
            [MethodContext]
            [Obsolete]
            public bool? UseWinPCap { get; set; }
            
            [DisplayName("TCP target port")]
            public int? TCPTargetPort { get; set; }
            
            [DisplayName("UDP target port")]
            public int? UDPTargetPort { get; set; }
            
            [DisplayName("UDP packet type")]
            public string UDPPacketType { get; set; }
            
            [Obsolete]
            [CommandEditor("udp-fixed-port")]
            [DisplayName("UDP fixed port packets")]
            public int? UDPPacketStyle { get; set; }
            
            [DisplayName("Time to wait for packet reply")]
            public int? TimeoutTime { get; set; }
            
            [DisplayName("Packet send delay")]
            public int? InterHopDelay { get; set; }
            
            [DisplayName("Packet size")]
            public int? PacketSize { get; set; }

            [Obsolete("Packet size is shared between packet types in V5. Create separate configurations for different packet sizes.")]
            [DisplayName("IPv6-specific packet size")]
            public int? PacketSizeIPv6 { get; set; }
            
            [DisplayName("Don't fragment packets")]
            public bool? SetDontFragmentFlag { get; set; }
            
            /// <summary>
            /// As a nullable byte it holds only 0 through 255, or null, so a larger value cannot be
            /// stored in this property.
            /// </summary>
            [DisplayName("ToS/DCSP header byte")]
            public byte? ToSByte { get; set; }
            
            [Obsolete]
            [MethodContext]
            public bool? NonThreadedDNS { get; set; }
            
            [Obsolete]
            [DisplayName("Trace specific hop only")]
            public int? StartingHop { get; set; }
            
            [DisplayName("Packet string value (advanced cargo options)")]
            public string PacketCargoString { get; set; }
            
            [DisplayName("Advanced cargo options")]
            public int? PacketCargoType { get; set; }
            
            [DisplayName("packet cargo file (advanced cargo options)")]
            public string PacketCargoFile { get; set; }
            
            [BookmarkTree]
            [DisplayName("Auto-save data")]
            [CommandEditor("auto-save-data")]
            public bool? AutoSaveData { get; set; }
            
            [MethodContext]
            public int? AutoSaveDataInterval { get; set; }
            
            [MethodContext]
            public string AutoSaveDataFileName { get; set; }
            
            [DisplayName("Auto-save image")]
            [CommandEditor("auto-save-image")]
            [Obsolete]
            public bool? AutoSaveImage { get; set; }
            
            [MethodContext]
            public int? AutoSaveImageInterval { get; set; }
            
            [MethodContext]
            public string AutoSaveImageFileName { get; set; }
            
            [MethodContext]
            public string AutoSaveImageFileType { get; set; }
            
            [Obsolete]
            [DisplayName("Max samples in memory")]
            [MethodContext]
            public int? MaxStoredSampleCount { get; set; }

            [MethodContext]
            [DisplayName("Max thread count")]
            [Obsolete]
            public int? MaxThreadCount { get; set; }
        }

        /// <summary>
        /// Two optional display flags, both null until assigned.
        /// </summary>
        public class Graph : ProjectLayout
        {
            [DisplayName("Show settings in columns/tabs")]
            public bool? ShowSettingsNameInDescription { get; set; }
            
            [DisplayName("Disable round trip row")]
            public bool? ShowRoundTripRow { get; set; }
        }

        public class Summary : ProjectLayout
        {
            [DisplayName("Auto show time graphs for targets added to summary screen")]
            public bool? AutoShowTimeGraphs { get; set; }
        }

        /// <summary>
        /// Port is a nullable int and the credentials are plain strings; this class does no
        /// validation of either.
        /// </summary>
        public class HTTPServer : ProjectLayout
        {
            [DisplayName("Web server enabled")]
            public bool? Enabled { get; set; }
            
            [DisplayName("Web server port")]
            public int? Port { get; set; }
            
            [DisplayName("Web server authentication username")]
            public string UserName { get; set; }
            
            [DisplayName("Web server authentication password")]
            public string Password { get; set; }
        }

        /// <summary>
        /// SMTPPort stays null when unassigned instead of defaulting to 0.
        /// </summary>
        public class EMail : ProjectLayout
        {
            [DisplayName("Return address")]
            public string ReturnAddress { get; set; }
            
            [DisplayName("SMTP server")]
            public string SMTPServer { get; set; }
            
            [DisplayName("SMTP port")]
            public int? SMTPPort { get; set; }
            
            [DisplayName("Use SMTP authentication")]
            public bool? AuthenticateSMTP { get; set; }
            
            [DisplayName("SMTP username")]
            public string SMTPUsername { get; set; }
            
            [DisplayName("SMTP password")]
            public string SMTPPassword { get; set; }
            
            [DisplayName("Use StartTLS")]
            public bool? UseSTARTTLSIfAvailable { get; set; }
        }

        public class Advanced : ProjectLayout
        {
            [Obsolete]
            [MethodContext]
            public bool? MultiThreaded { get; set; }
        }

        public class Samples : ProjectLayout
        {
            [Obsolete]
            [MethodContext]
            public bool? PromptForSaveOnClose { get; set; }
        }

        /// <summary>
        /// Apart from the settings, this class holds the one decision method in the file and an
        /// UnreadableFormat flag.
        /// </summary>
        public class Workspace : ProjectLayout
        {
            [DisplayName("Save data along with workspace")]
            public bool? SaveDataWithWorkspace { get; set; }
            
            [DisplayName("Load last workspace on startup")]
            public bool? LoadOnStartup { get; set; }

            public string CurrentWorkspace { get; set; }
            
            [DisplayName("Auto save")]
            public bool? AutoSave { get; set; }
            
            [DisplayName("Auto save interval minutes")]
            public int? AutoSaveInterval { get; set; }
            
            /// <summary>
            /// Returns true only when startup loading is on, a workspace path is set and that file
            /// exists on disk right now.
            /// </summary>
            public bool ShouldImportWorkspace()
            {
                // A null LoadOnStartup counts as false; the && operators short-circuit, so
                // File.Exists runs only for a non-blank path. Example: LoadOnStartup true with
                // CurrentWorkspace "   " returns false without touching the disk.
                return (LoadOnStartup??false) && !string.IsNullOrWhiteSpace(CurrentWorkspace) &&
                       File.Exists(CurrentWorkspace);
            }

            /// <summary>
            /// A plain bool rather than bool?, so it reads false until set, and
            /// ShouldImportWorkspace does not look at it.
            /// </summary>
            public bool UnreadableFormat { get; set; }
        }

        /// <summary>
        /// Ties the UnknownSection shape to one fixed section name, so it can be created without
        /// passing a name.
        /// </summary>
        public class TimeGraphIntervals : UnknownSection
        {
            /// <summary>
            /// The base constructor stores "TimeGraphIntervals" in SectionName; the setter stays
            /// public, so the name can still be changed later.
            /// </summary>
            public TimeGraphIntervals() : base("TimeGraphIntervals")
            {
            }
        }

        /// <summary>
        /// Declares no members, so it carries only what ProjectLayout provides.
        /// </summary>
        public class HTTPServerMapping : ProjectLayout
        {
        }

        /// <summary>
        /// ConfigCount has the same name as the first entry in Scripting.IgnoreWhitelist.
        /// </summary>
        public class Settings : ProjectLayout
        {
            [MethodContext]
            public int? ConfigCount { get; set; }
        }

        /// <summary>
        /// Both script lists start empty, so reading them is null-free unless someone assigns null.
        /// </summary>
        public class Scripting : ProjectLayout
        {
            /// <summary>
            /// Only the field reference is read-only; the array's elements can still be
            /// overwritten, and the matching is by exact string, so case differences would not
            /// match.
            /// </summary>
            public static readonly string[] IgnoreWhitelist = new string[]
            {
                @"ConfigCount",
                @"EmailEvent",
                @"EnabledScripts",
                @"EmailOverride",
                @"HttpServerOverride"
            };

            /// <summary>
            /// Initialized to an empty list, so callers can Add without checking for null first.
            /// </summary>
            public List<string> EnabledScripts { get; set; } = new List<string>();

            public List<string> DisabledScripts { get; set; } = new List<string>();
        }
        
        /// <summary>
        /// The outer list starts empty, but each MaskAssociation inside it needs its own
        /// AlertNumbers list assigned.
        /// </summary>
        public class AlertTargets : ProjectLayout
        {
            public List<MaskAssociation> MaskAssociations { get; set; } = new List<MaskAssociation>();

            public class MaskAssociation
            {
                public string Mask { get; set; }
                /// <summary>
                /// Unlike MaskAssociations, this list has no initializer, so it is null until
                /// assigned.
                /// </summary>
                public List<int> AlertNumbers { get; set; }
            }
        }

        /// <summary>
        /// Each member is given an explicit number, so stored integers keep their meaning even if
        /// the members are reordered.
        /// </summary>
        public enum PacketType
        {
            /// <summary>
            /// Value 0 is also what default(PacketType) yields, which matters for a non-nullable
            /// use of the enum.
            /// </summary>
            ptRawSockets = 0,
            ptUDP = 1,
            ptTCP = 2
        }
    }
}
