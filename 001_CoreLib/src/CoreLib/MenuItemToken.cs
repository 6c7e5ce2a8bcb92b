/*
 * Defines a shared palette of FunctionProvider values and picks among them by theme. The static
 * fields are built once, through DeleteVector with a looked-up string and a number, through
 * ClearIcon or SaveServer with four numbers, or copied from existing FunctionProvider members.
 * Each selector method compares its ResourceInfo argument with ResourceInfo.nextAddress, returning
 * its first option on a match and its second for any other theme. Three nested holder types let
 * one call return a matched group of values for a single theme.
 */
namespace CoreLib
{
    public class MenuItemToken
    {
        #region Dark
        /// <summary>
        /// Static readonly initializers run in textual order when the class is initialized, so a
        /// field may only be built from fields declared above it; one read before its initializer
        /// has run yields the default value.
        /// </summary>
        public static readonly FunctionProvider colorInstance = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76874), 1);
        public static readonly FunctionProvider nextAddress = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76887), 1);
        public static readonly FunctionProvider rootNode = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76900), 1);
        public static readonly FunctionProvider nameAvailable = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76913), 1);
        public static readonly FunctionProvider queryHandle = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76926), 1);
        public static readonly FunctionProvider versionHeader = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76939), 1);
        public static readonly FunctionProvider lastNode = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76952), 1);
        public static readonly FunctionProvider previousFont = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76965), 1);
        public static readonly FunctionProvider namesCount = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76978), 1);
        public static readonly FunctionProvider userDataCollection = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76991), 1);
        public static readonly FunctionProvider keywordsDisposed = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77004), 1);
        public static readonly FunctionProvider previousQuery = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77017), 1);
        public static readonly FunctionProvider dataID = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77030), 1);
        public static readonly FunctionProvider lockDisposed = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77043), 1);
        public static readonly FunctionProvider handlerInstance = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77056), 1);
        public static readonly FunctionProvider timerLength = FunctionProvider.ClearIcon(1, 0, 0, 0.8f);
        public static readonly FunctionProvider lockToken = FunctionProvider.ClearIcon(0, 0, 1, 0.8f);
        public static readonly FunctionProvider urlAvailable = FunctionProvider.ClearIcon((byte)0x00, (byte)0xAC, (byte)0xDA, (byte)0xFF);
        public static readonly FunctionProvider lastGenerator = FunctionProvider.ClearIcon(0.2f, 0.2f, 0.2f, 0.8f);
        public static readonly FunctionProvider previousCaption = FunctionProvider.ClearIcon(0.8f, 0.8f, 0.8f, 0.8f);
        public static readonly FunctionProvider valuesHeader = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77069), 1);
        public static readonly FunctionProvider wrapperPosition = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77082), 1);
        /// <summary>
        /// The SaveServer calls here all pass zero for their first two arguments and differ in the
        /// last two; fontEnabled and nameCollection pass identical arguments but come from separate
        /// calls.
        /// </summary>
        public static readonly FunctionProvider managerAvailable = FunctionProvider.SaveServer(0, 0, 0.96f, 1);
        public static readonly FunctionProvider optionsCollection = FunctionProvider.ClearIcon((byte)0x1C, (byte)0x3A, (byte)0x0E, (byte)0xB4);
        public static readonly FunctionProvider fontEnabled = FunctionProvider.SaveServer(0, 0, 0.75f, 1);
        /// <summary>
        /// managerID and nameDisposed are taken directly from FunctionProvider static members
        /// rather than built here.
        /// </summary>
        public static readonly FunctionProvider managerID = FunctionProvider.PublishGroup;
        public static readonly FunctionProvider activeKeywords = FunctionProvider.ClearIcon((byte)0x70, (byte)0x70, (byte)0x75, (byte)0xFF);
        public static readonly FunctionProvider nameMap = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77095), 1);
        public static readonly FunctionProvider nameCollection = FunctionProvider.SaveServer(0, 0, 0.75f, 1);
        public static readonly FunctionProvider lastCancel = FunctionProvider.ClearIcon((byte)0x6E, (byte)0x00, (byte)0x01, (byte)0xFF);
        public static readonly FunctionProvider colorCount = FunctionProvider.SaveServer(0, 0, 0.03f, 0.08f);
        public static readonly FunctionProvider childTimer = FunctionProvider.SaveServer(0, 0, 0.03f, 0.4f);
        public static readonly FunctionProvider dataPosition = FunctionProvider.SaveServer(0, 0, 0.03f, 0.21f);
        public static readonly FunctionProvider pathInitialized = FunctionProvider.SaveServer(0, 0, 0.03f, 0.35f);
        public static readonly FunctionProvider activeLock = FunctionProvider.SaveServer(0, 0, 0.7f, 0.6f);
        public static readonly FunctionProvider nodeID = FunctionProvider.SaveServer(0, 0, 0.7f, 0.35f);
        public static readonly FunctionProvider nameDisposed = FunctionProvider.AllocateFile;
        public static readonly FunctionProvider queryToken = FunctionProvider.ClearIcon(0, 0, 0, 0.6f);
        public static readonly FunctionProvider firstQuery = FunctionProvider.SaveServer(0, 0, 0.1f, 1);
        public static readonly FunctionProvider captionCache = FunctionProvider.SaveServer(0, 0, 1, 1);
        public static readonly FunctionProvider parentLine = FunctionProvider.SaveServer(0, 0, 0.25f, 1);
        /// <summary>
        /// These four fields hold the same value as parentLine; they depend on being declared after
        /// it, because a copy made before parentLine is initialized would keep the default instead.
        /// </summary>
        public static readonly FunctionProvider reasonLength = parentLine;
        public static readonly FunctionProvider currentSession = parentLine;
        public static readonly FunctionProvider captionCount = parentLine;
        public static readonly FunctionProvider namesCache = parentLine;
        /// <summary>
        /// messageSet and activeTimer are built from identical arguments by separate calls.
        /// </summary>
        public static readonly FunctionProvider messageSet = FunctionProvider.ClearIcon((byte)0xC3, (byte)0x00, (byte)0x00, (byte)0xFF);
        public static readonly FunctionProvider activeTimer = FunctionProvider.ClearIcon((byte)0xC3, (byte)0x00, (byte)0x00, (byte)0xFF);
        public static readonly FunctionProvider logID = FunctionProvider.SaveServer(0, 0, 0.35f, 1);
        public static readonly FunctionProvider userDataLength = FunctionProvider.SaveServer(0, 0, 0.65f, 1);
        #endregion Dark
        /// <summary>
        /// handlerInitialized passes 0.3f as the second DeleteVector argument, where every other
        /// DeleteVector call in this class passes 1.
        /// </summary>
        public static readonly FunctionProvider handlerInitialized = FunctionProvider.DeleteVector(ViewTree.PublishGroup(1929), 0.3f);

        public static readonly FunctionProvider filterID = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77108), 1);
        public static readonly FunctionProvider previousNames = FunctionProvider.SaveServer(0, 0, 0.1f, 0.08f);
        public static readonly FunctionProvider parentAddress = FunctionProvider.SaveServer(0, 0, 0.9f, 0.16f);
        public static readonly FunctionProvider activePropStore = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77121), 1);
        /// <summary>
        /// filter reuses key 76926, the same key and second argument as queryHandle.
        /// </summary>
        public static readonly FunctionProvider filter = FunctionProvider.DeleteVector(ViewTree.PublishGroup(76926), 1);
        public static readonly FunctionProvider cancelHeader = FunctionProvider.DeleteVector(ViewTree.PublishGroup(77134), 1);
        public static readonly FunctionProvider firstContainer = FunctionProvider.ClearIcon((byte)0xA3, (byte)0xAC, (byte)0xA0, (byte)0xFF);
        public static readonly FunctionProvider addressInstance = FunctionProvider.ClearIcon(1, 1, 1, 0.75f);
        public static readonly FunctionProvider userDataEnabled = FunctionProvider.ClearIcon((byte)0x32, (byte)0x32, (byte)0x32, (byte)0xFF);
        public static readonly FunctionProvider uriSet = FunctionProvider.ClearIcon((byte)0xFE, (byte)0xD2, (byte)0xCE, (byte)0xFF);
        public static readonly FunctionProvider pathSet = FunctionProvider.ClearIcon((byte)0x56, (byte)0x2E, (byte)0x2D, (byte)0xFF);
        public static readonly FunctionProvider previousCancel = FunctionProvider.ClearIcon((byte)0xFF, (byte)0xEC, (byte)0xCF, (byte)0xFF);
        public static readonly FunctionProvider lineList = FunctionProvider.ClearIcon((byte)0x5F, (byte)0x50, (byte)0x21, (byte)0xFF);
        public static readonly FunctionProvider uriInstance = FunctionProvider.ClearIcon((byte)0xE0, (byte)0xF0, (byte)0xD7, (byte)0xFF);
        public static readonly FunctionProvider rootManager = FunctionProvider.ClearIcon((byte)0x2E, (byte)0x4D, (byte)0x29, (byte)0xFF);

        #region Light

        /// <summary>
        /// Each selector below returns its first option only when theme equals
        /// ResourceInfo.nextAddress, and every other theme gets the second. PublishGroup and
        /// AllocateFile share the matching result, nextAddress, but differ for other themes:
        /// colorInstance against lastNode.
        /// </summary>
        public static FunctionProvider PublishGroup(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? nextAddress : MenuItemToken.colorInstance;
        
        /// <summary>
        /// QuoteDrive and FindXmlFile likewise both return nameAvailable on a match and differ only
        /// in their fallback, rootNode against previousFont.
        /// </summary>
        public static FunctionProvider QuoteDrive(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? nameAvailable : rootNode;
        public static FunctionProvider NavigateControl(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? versionHeader : queryHandle;
        public static FunctionProvider AllocateFile(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? nextAddress : lastNode;

        public static FunctionProvider FindXmlFile(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? nameAvailable : previousFont;

        /// <summary>
        /// Builds a fresh Project on every call, so a caller may change its properties without
        /// affecting other callers, while the values it holds are those of the shared statics.
        /// Circle is timerLength whatever the theme.
        /// </summary>
        public static Project DisableDatabase(ResourceInfo theme)
        {
            Project project = new Project
            {
                Circle = timerLength,
                Cross = theme == ResourceInfo.nextAddress ? urlAvailable : lockToken,
                PacketLoss = theme == ResourceInfo.nextAddress ? dataID : previousQuery,
                PacketLossBorder = theme == ResourceInfo.nextAddress ? handlerInstance : lockDisposed,
                MinAndMaxBar = theme == ResourceInfo.nextAddress ? previousCaption : lastGenerator
            };
            return project;
        }

        /// <summary>
        /// UncheckPane chooses queryToken, built by ClearIcon, on a match and activeLock, built by
        /// SaveServer, otherwise.
        /// </summary>
        public static FunctionProvider UncheckPane(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? queryToken : activeLock;
        public static FunctionProvider QuoteBookmark(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? fontEnabled : optionsCollection;
        public static FunctionProvider UnregisterPlugin(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? nameCollection : nameMap;

        /// <summary>
        /// FindAssistant, CloseComponent and ClearMenuItem each choose between two SaveServer
        /// results declared above.
        /// </summary>
        public static FunctionProvider FindAssistant(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? childTimer : colorCount;
        public static FunctionProvider CloseComponent(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? pathInitialized : dataPosition;
        public static FunctionProvider ClearMenuItem(ResourceInfo theme) => theme == ResourceInfo.nextAddress ? parentAddress : previousNames;

        /// <summary>
        /// Returns a new ReferenceList on each call with all three properties set; the matching
        /// theme gets userDataEnabled, filter and firstContainer, and any other theme gets
        /// addressInstance, activePropStore and cancelHeader.
        /// </summary>
        public static ReferenceList SearchBookmark(ResourceInfo theme)
        {
            ReferenceList referenceList = new ReferenceList
            {
                Background = theme == ResourceInfo.nextAddress ? userDataEnabled : addressInstance,
                Line = theme == ResourceInfo.nextAddress ? filter : activePropStore,
                TargetLine = theme == ResourceInfo.nextAddress ? firstContainer : cancelHeader
            };
            return referenceList;
        }

        /// <summary>
        /// Returns a new DatabaseDesigner on each call with all four public fields filled; on the
        /// matching theme nameAvailable gets captionCache, otherwise firstQuery.
        /// </summary>
        public static DatabaseDesigner IncreasePlugin(ResourceInfo theme)
        {
            DatabaseDesigner databaseDesigner = new DatabaseDesigner
            {
                colorInstance = theme == ResourceInfo.nextAddress ? rootManager : uriInstance,
                nextAddress = theme == ResourceInfo.nextAddress ? lineList : previousCancel,
                rootNode = theme == ResourceInfo.nextAddress ? pathSet : uriSet,
                nameAvailable = theme == ResourceInfo.nextAddress ? captionCache : firstQuery
            };
            return databaseDesigner;
        }

        #endregion

        #region class

        /// <summary>
        /// Plain holder for five FunctionProvider values with no validation or change notification;
        /// the properties only wrap their backing fields, and a property left unset keeps its
        /// type's default.
        /// </summary>
        public class Project
        {
            private FunctionProvider circle;

            private FunctionProvider cross;

            private FunctionProvider packetLoss;

            private FunctionProvider packetLossBorder;

            private FunctionProvider minAndMaxBar;

            public FunctionProvider Circle
            {
                get => circle;

                set => circle = value;
            }

            public FunctionProvider Cross
            {
                get => cross;

                set => cross = value;
            }

            public FunctionProvider PacketLoss
            {
                get => packetLoss;

                set => packetLoss = value;
            }

            public FunctionProvider PacketLossBorder
            {
                get => packetLossBorder;

                set => packetLossBorder = value;
            }

            public FunctionProvider MinAndMaxBar
            {
                get => minAndMaxBar;

                set => minAndMaxBar = value;
            }
        }

        /// <summary>
        /// Holds three values in the same way as Project; SearchBookmark sets all three when it
        /// builds one.
        /// </summary>
        public class ReferenceList
        {
            private FunctionProvider background;

            private FunctionProvider line;

            private FunctionProvider targetLine;


            public FunctionProvider Background
            {
                get => background;

                set => background = value;
            }

            public FunctionProvider Line
            {
                get => line;

                set => line = value;
            }

            public FunctionProvider TargetLine
            {
                get => targetLine;

                set => targetLine = value;
            }
        }

        /// <summary>
        /// Exposes public fields instead of properties. Inside this type, colorInstance,
        /// nextAddress, rootNode and nameAvailable are instance fields, separate from the outer
        /// class's static fields of the same names; IncreasePlugin assigns them from outer fields
        /// with other names.
        /// </summary>
        public class DatabaseDesigner
        {
            public FunctionProvider colorInstance;
            public FunctionProvider nextAddress;
            public FunctionProvider rootNode;
            public FunctionProvider nameAvailable;
        }

        #endregion Class
    }
}
