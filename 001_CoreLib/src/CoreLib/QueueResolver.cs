/*
 * Declares a class deriving from Remoting.RemotableService and implementing IPingServer and
 * IDisposable, whose members here are mostly state holders and thread-safe events. Every event has
 * a private delegate field and custom add and remove accessors. These rebuild the invocation list
 * with Delegate.Combine or Delegate.Remove, pass the result through a static PublishGroup call on
 * some other type, and install it with an Interlocked.CompareExchange retry loop, so handlers can
 * subscribe and unsubscribe from many threads without a lock. Three raisers read those fields:
 * FreeSelection and GenerateEditor each forward an exception to one event, and PublishGroup
 * forwards trace data to IncreasePlugin for every trace and to ResolveBitmap only once the trace
 * is complete. The other members are constants, settable delegate and object properties, and
 * fields holding storage, synchronization primitives, and plain and concurrent dictionaries.
 */
namespace CoreLib
{
    using global::Seldevel.Controller;
    using System;
    using System.CodeDom.Compiler;
    using System.Threading;
    
    
    public partial class QueueResolver : Remoting.RemotableService, global::Seldevel.Controller.IPingServer, IDisposable
    {
        /// <summary>
        /// Public constants are copied into each caller when that caller is compiled, so an
        /// assembly built against one value keeps it until it is rebuilt; the two constants below
        /// behave the same way.
        /// </summary>
        public const int colorInstance = 1000;

        public const int nextAddress = 1000;

        public const int rootNode = 500000;

        /// <summary>
        /// Backing field for DefaultConfigurationID; the property's setter is private, so the value
        /// can change only from inside this class, while callers can only read it.
        /// </summary>
        private string defaultConfigurationId;
        /// <summary>
        /// Backing field for DefaultTraceInterval, under the same read-only-from-outside rule; as a
        /// TimeSpan it holds TimeSpan.Zero until the class assigns it.
        /// </summary>
        private TimeSpan defaultTraceInterval;
        /// <summary>
        /// readonly, so the reference is fixed once construction finishes; the object it points to
        /// can still change state.
        /// </summary>
        private readonly StoreSet storeSet;
        /// <summary>
        /// Exposed through CloseComponent and, unlike storeSet, not readonly, so code in this class
        /// may swap the instance, and later reads of the property return the new one.
        /// </summary>
        private MagHubService magHubService;
        /// <summary>
        /// Exposed through SearchBookmark, with the same replace-from-inside rule as magHubService.
        /// </summary>
        private DirectoryManager directoryManager;
        /// <summary>
        /// A List is not safe for concurrent writes, so any thread that changes this list alongside
        /// currentAddinType needs its own synchronization.
        /// </summary>
        private System.Collections.Generic.List<AddinType> addinTypes;
        private AddinType currentAddinType;
        private Seldevel.Persistence.ISquad primarySquad;
        private Seldevel.Persistence.ISquad secondarySquad;
        /// <summary>
        /// Public fields rather than properties, so any caller can read or replace these
        /// DialogQueue references directly, and this class gets no notice of the change.
        /// </summary>
        public DialogQueue bbh;
        public DialogQueue bbi;
        /// <summary>
        /// Cancelling this source signals every token taken from it, and a cancelled source cannot
        /// be reset, so starting work again after a cancel needs a new instance.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// An AutoResetEvent lets one waiting thread through per Set and then returns to
        /// non-signaled by itself; signalEvent further down is the same kind of primitive.
        /// </summary>
        private AutoResetEvent resetEvent;
        private readonly TreeNodeConverter treeNodeConverter;
        /// <summary>
        /// Both delegates stay null until a caller assigns them through EffectiveMode and
        /// GetCurrentLicense, and invoking a null delegate throws, so a call site has to check
        /// before invoking.
        /// </summary>
        private System.Func<Seldevel.Licensing.LicenseStatusMode> effectiveMode;
        private System.Func<EditorManager> getCurrentLicense;
        /// <summary>
        /// A readonly bool can be set only during construction and is false if construction leaves
        /// it unassigned.
        /// </summary>
        private readonly bool enabled;
        /// <summary>
        /// Public field of the nested PaneAttribute type, which any caller can read or replace.
        /// </summary>
        public QueueResolver.PaneAttribute bde;

        /// <summary>
        /// A thin wrapper with no validation and no change notification, so assigning it from
        /// inside the class raises none of the events below.
        /// </summary>
        public string DefaultConfigurationID {
            get {
                return defaultConfigurationId;
            }
            private set {
                defaultConfigurationId = value;
            }
        }

        public TimeSpan DefaultTraceInterval {
            get {
                return defaultTraceInterval;
            }
            private set {
                defaultTraceInterval = value;
            }
        }

        /// <summary>
        /// Returns the magHubService field as it is; with no setter, outside code cannot replace
        /// it, and it reads null until the class assigns the field.
        /// </summary>
        public MagHubService CloseComponent {
            get {
                return magHubService;
            }
        }

        /// <summary>
        /// Read-only view of directoryManager, under the same rules as CloseComponent.
        /// </summary>
        public DirectoryManager SearchBookmark {
            get {
                return directoryManager;
            }
        }

        /// <summary>
        /// Custom accessors make subscription lock-free. Each pass reads the current delegate,
        /// builds a new list from it, and stores the new list only if the field still holds what
        /// was read. If another thread changed the field in between, CompareExchange returns that
        /// newer value and the loop retries from it, so no concurrent subscription is lost. The
        /// static DomainStream.PublishGroup is a different member from this class's own
        /// PublishGroup method.
        /// </summary>
        public event AspectConverter IncreasePlugin
        {
            add
            {
                AspectConverter handler;
                // Snapshot of the current invocation list; each attempt builds its new list from
                // this snapshot alone.
                AspectConverter handler2 = this.increasePlugin;
                do
                {
                    handler = handler2;
                    // Delegate.Combine returns value itself when handler is null and otherwise
                    // appends value after handler's entries; the combined delegate then goes
                    // through DomainStream.PublishGroup, and what that call returns is what gets
                    // stored.
                    AspectConverter value2 = DomainStream.PublishGroup(System.Delegate.Combine(handler, value));
                    // Stores value2 only if the field still holds handler, and always returns what
                    // the field held just before, which becomes the next snapshot if the loop
                    // repeats.
                    handler2 = System.Threading.Interlocked.CompareExchange<AspectConverter>(ref this.increasePlugin, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            // Mirrors add but uses Delegate.Remove, which drops the last occurrence of value's
            // invocation list and returns handler unchanged when value is not subscribed. Removing
            // the only handler yields null, so the field returns to null, which is how the
            // raisers' null checks detect that no handlers are attached.
            remove
            {
                AspectConverter handler;
                AspectConverter handler2 = this.increasePlugin;
                do
                {
                    handler = handler2;
                    AspectConverter value2 = DomainStream.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<AspectConverter>(ref this.increasePlugin, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        /// <summary>
        /// Backing field for IncreasePlugin. Code in this class reads it directly to raise the
        /// event, while outside code can only subscribe and unsubscribe through the accessors.
        /// </summary>
        private AspectConverter increasePlugin;
        
        /// <summary>
        /// Backing field for ResolveBitmap, which PublishGroup raises only for completed traces.
        /// </summary>
        private ClientList resolveBitmap;
        
        /// <summary>
        /// Same compare-and-swap subscription loop as IncreasePlugin, with FileTable.PublishGroup
        /// applied to each rebuilt list of ClientList handlers.
        /// </summary>
        public event ClientList ResolveBitmap {
            add {
                ClientList handler;
                ClientList handler2 = this.resolveBitmap;
                do {
                    handler = handler2;
                    ClientList value2 = FileTable.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ClientList>(ref this.resolveBitmap, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                ClientList handler;
                ClientList handler2 = this.resolveBitmap;
                do {
                    handler = handler2;
                    ClientList value2 = FileTable.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ClientList>(ref this.resolveBitmap, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private SymbolSettings clearIcon;
        
        /// <summary>
        /// SymbolSettings handlers, rebuilt through ComponentService.PublishGroup on each add or
        /// remove and stored with the same retry loop.
        /// </summary>
        public event SymbolSettings ClearIcon {
            add {
                SymbolSettings handler;
                SymbolSettings handler2 = this.clearIcon;
                do {
                    handler = handler2;
                    SymbolSettings value2 = ComponentService.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<SymbolSettings>(ref this.clearIcon, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                SymbolSettings handler;
                SymbolSettings handler2 = this.clearIcon;
                do {
                    handler = handler2;
                    SymbolSettings value2 = ComponentService.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<SymbolSettings>(ref this.clearIcon, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private CommandHelper collectionStatusEvent;
        
        /// <summary>
        /// Subscription list for CommandHelper handlers; TreeNodeService.PublishGroup sees every
        /// rebuilt list before it is stored.
        /// </summary>
        public event CommandHelper CollectionStatusEvent {
            add {
                CommandHelper handler;
                CommandHelper handler2 = this.collectionStatusEvent;
                do {
                    handler = handler2;
                    CommandHelper value2 = TreeNodeService.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<CommandHelper>(ref this.collectionStatusEvent, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                CommandHelper handler;
                CommandHelper handler2 = this.collectionStatusEvent;
                do {
                    handler = handler2;
                    CommandHelper value2 = TreeNodeService.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<CommandHelper>(ref this.collectionStatusEvent, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private ProcessSite settingsChangedEvent;
        
        /// <summary>
        /// ProcessSite handlers kept in settingsChangedEvent. StreamDictionary.PublishGroup runs
        /// inside the loop, so when a subscription races another thread and retries, the helper is
        /// called again for each attempt, not once per subscription.
        /// </summary>
        public event ProcessSite SettingsChangedEvent {
            add {
                ProcessSite handler;
                ProcessSite handler2 = this.settingsChangedEvent;
                do {
                    handler = handler2;
                    ProcessSite value2 = StreamDictionary.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ProcessSite>(ref this.settingsChangedEvent, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                ProcessSite handler;
                ProcessSite handler2 = this.settingsChangedEvent;
                do {
                    handler = handler2;
                    ProcessSite value2 = StreamDictionary.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ProcessSite>(ref this.settingsChangedEvent, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        /// <summary>
        /// Backing field for DeleteVector, read by FreeSelection.
        /// </summary>
        private FileConverter deleteVector;
        
        /// <summary>
        /// FileConverter subscriptions, rebuilt through RegistryEditor.PublishGroup; FreeSelection
        /// invokes this list with an exception.
        /// </summary>
        public event FileConverter DeleteVector {
            add {
                FileConverter handler;
                FileConverter handler2 = this.deleteVector;
                do {
                    handler = handler2;
                    FileConverter value2 = RegistryEditor.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<FileConverter>(ref this.deleteVector, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                FileConverter handler;
                FileConverter handler2 = this.deleteVector;
                do {
                    handler = handler2;
                    FileConverter value2 = RegistryEditor.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<FileConverter>(ref this.deleteVector, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        /// <summary>
        /// SaveServer and SaveTextFile share the Action&lt;Exception&gt; delegate type and the
        /// DiskLoader.PublishGroup helper but keep separate fields, so a handler added to one is
        /// never called through the other.
        /// </summary>
        private System.Action<System.Exception> saveServer;
        
        /// <summary>
        /// Exception handlers for SaveServer, combined through DiskLoader.PublishGroup with the
        /// same retry loop.
        /// </summary>
        public event System.Action<System.Exception> SaveServer {
            add {
                System.Action<System.Exception> handler;
                System.Action<System.Exception> handler2 = this.saveServer;
                do {
                    handler = handler2;
                    System.Action<System.Exception> value2 = DiskLoader.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<System.Action<System.Exception>>(ref this.saveServer, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                System.Action<System.Exception> handler;
                System.Action<System.Exception> handler2 = this.saveServer;
                do {
                    handler = handler2;
                    System.Action<System.Exception> value2 = DiskLoader.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<System.Action<System.Exception>>(ref this.saveServer, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private System.Action<System.Exception> saveTextFile;
        
        /// <summary>
        /// Exception handlers for SaveTextFile, which GenerateEditor raises; the list is built the
        /// same way as SaveServer's.
        /// </summary>
        public event System.Action<System.Exception> SaveTextFile {
            add {
                System.Action<System.Exception> handler;
                System.Action<System.Exception> handler2 = this.saveTextFile;
                do {
                    handler = handler2;
                    System.Action<System.Exception> value2 = DiskLoader.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<System.Action<System.Exception>>(ref this.saveTextFile, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                System.Action<System.Exception> handler;
                System.Action<System.Exception> handler2 = this.saveTextFile;
                do {
                    handler = handler2;
                    System.Action<System.Exception> value2 = DiskLoader.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<System.Action<System.Exception>>(ref this.saveTextFile, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private System.Action<BitmapProvider> formatImage;
        
        /// <summary>
        /// Handlers that receive a BitmapProvider, with each rebuilt list passing through
        /// Selection.PublishGroup; BitmapProvider is also the element type of bitmapProviderList
        /// and of the two concurrent dictionaries at the end of the class.
        /// </summary>
        public event System.Action<BitmapProvider> FormatImage {
            add {
                System.Action<BitmapProvider> handler;
                System.Action<BitmapProvider> handler2 = this.formatImage;
                do {
                    handler = handler2;
                    System.Action<BitmapProvider> value2 = Selection.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<System.Action<BitmapProvider>>(ref this.formatImage, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                System.Action<BitmapProvider> handler;
                System.Action<BitmapProvider> handler2 = this.formatImage;
                do {
                    handler = handler2;
                    System.Action<BitmapProvider> value2 = Selection.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<System.Action<BitmapProvider>>(ref this.formatImage, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private GroupSettings sessionPersistenceUpdated;
        
        /// <summary>
        /// GroupSettings subscriptions, rebuilt through DialogEventArgs.PublishGroup before each
        /// exchange.
        /// </summary>
        public event GroupSettings SessionPersistenceUpdated {
            add {
                GroupSettings handler;
                GroupSettings handler2 = this.sessionPersistenceUpdated;
                do {
                    handler = handler2;
                    GroupSettings value2 = DialogEventArgs.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<GroupSettings>(ref this.sessionPersistenceUpdated, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                GroupSettings handler;
                GroupSettings handler2 = this.sessionPersistenceUpdated;
                do {
                    handler = handler2;
                    GroupSettings value2 = DialogEventArgs.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<GroupSettings>(ref this.sessionPersistenceUpdated, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private DirectoryEditor squadListUpdated;
        
        /// <summary>
        /// DirectoryEditor subscriptions, rebuilt through EditorTable.PublishGroup.
        /// </summary>
        public event DirectoryEditor SquadListUpdated {
            add {
                DirectoryEditor handler;
                DirectoryEditor handler2 = this.squadListUpdated;
                do {
                    handler = handler2;
                    DirectoryEditor value2 = EditorTable.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DirectoryEditor>(ref this.squadListUpdated, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                DirectoryEditor handler;
                DirectoryEditor handler2 = this.squadListUpdated;
                do {
                    handler = handler2;
                    DirectoryEditor value2 = EditorTable.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DirectoryEditor>(ref this.squadListUpdated, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private StubManager squadStartedRunning;
        
        /// <summary>
        /// StubManager handlers, rebuilt through ComponentDesigner.PublishGroup; as with every
        /// event here, handlers run in the order they were added.
        /// </summary>
        public event StubManager SquadStartedRunning {
            add {
                StubManager handler;
                StubManager handler2 = this.squadStartedRunning;
                do {
                    handler = handler2;
                    StubManager value2 = ComponentDesigner.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<StubManager>(ref this.squadStartedRunning, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                StubManager handler;
                StubManager handler2 = this.squadStartedRunning;
                do {
                    handler = handler2;
                    StubManager value2 = ComponentDesigner.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<StubManager>(ref this.squadStartedRunning, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private NodeToken summaryListUpdated;
        
        /// <summary>
        /// NodeToken handlers, rebuilt through ToolbarContext.PublishGroup.
        /// </summary>
        public event NodeToken SummaryListUpdated {
            add {
                NodeToken handler;
                NodeToken handler2 = this.summaryListUpdated;
                do {
                    handler = handler2;
                    NodeToken value2 = ToolbarContext.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<NodeToken>(ref this.summaryListUpdated, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                NodeToken handler;
                NodeToken handler2 = this.summaryListUpdated;
                do {
                    handler = handler2;
                    NodeToken value2 = ToolbarContext.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<NodeToken>(ref this.summaryListUpdated, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private ConditionManager magnetoClientChanged;
        
        /// <summary>
        /// ConditionManager handlers, rebuilt through the static Form.PublishGroup, which is a
        /// separate member from the PublishGroup method declared in this class.
        /// </summary>
        public event ConditionManager MagnetoClientChanged {
            add {
                ConditionManager handler;
                ConditionManager handler2 = this.magnetoClientChanged;
                do {
                    handler = handler2;
                    ConditionManager value2 = Form.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ConditionManager>(ref this.magnetoClientChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                ConditionManager handler;
                ConditionManager handler2 = this.magnetoClientChanged;
                do {
                    handler = handler2;
                    ConditionManager value2 = Form.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ConditionManager>(ref this.magnetoClientChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private DockingPaneType magnetoConnectionChanged;
        
        /// <summary>
        /// DockingPaneType handlers, rebuilt through AssemblyEventArgs.PublishGroup.
        /// </summary>
        public event DockingPaneType MagnetoConnectionChanged {
            add {
                DockingPaneType handler;
                DockingPaneType handler2 = this.magnetoConnectionChanged;
                do {
                    handler = handler2;
                    DockingPaneType value2 = AssemblyEventArgs.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DockingPaneType>(ref this.magnetoConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                DockingPaneType handler;
                DockingPaneType handler2 = this.magnetoConnectionChanged;
                do {
                    handler = handler2;
                    DockingPaneType value2 = AssemblyEventArgs.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DockingPaneType>(ref this.magnetoConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private DriveOptions sentinelConnectionChanged;
        
        /// <summary>
        /// DriveOptions handlers, rebuilt through StubLayout.PublishGroup. Subscribing the same
        /// handler twice adds it twice, so it runs twice per raise, and each removal takes off one
        /// copy.
        /// </summary>
        public event DriveOptions SentinelConnectionChanged {
            add {
                DriveOptions handler;
                DriveOptions handler2 = this.sentinelConnectionChanged;
                do {
                    handler = handler2;
                    DriveOptions value2 = StubLayout.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DriveOptions>(ref this.sentinelConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                DriveOptions handler;
                DriveOptions handler2 = this.sentinelConnectionChanged;
                do {
                    handler = handler2;
                    DriveOptions value2 = StubLayout.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DriveOptions>(ref this.sentinelConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private AddinStack magnetoSentinelOnlineStatusChanged;
        
        /// <summary>
        /// AddinStack handlers, rebuilt through QueueLoader.PublishGroup.
        /// </summary>
        public event AddinStack MagnetoSentinelOnlineStatusChanged {
            add {
                AddinStack handler;
                AddinStack handler2 = this.magnetoSentinelOnlineStatusChanged;
                do {
                    handler = handler2;
                    AddinStack value2 = QueueLoader.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<AddinStack>(ref this.magnetoSentinelOnlineStatusChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                AddinStack handler;
                AddinStack handler2 = this.magnetoSentinelOnlineStatusChanged;
                do {
                    handler = handler2;
                    AddinStack value2 = QueueLoader.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<AddinStack>(ref this.magnetoSentinelOnlineStatusChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private PluginSettings magnetoClientConnectionChanged;
        
        /// <summary>
        /// PluginSettings handlers, rebuilt through SymbolStream.PublishGroup.
        /// </summary>
        public event PluginSettings MagnetoClientConnectionChanged {
            add {
                PluginSettings handler;
                PluginSettings handler2 = this.magnetoClientConnectionChanged;
                do {
                    handler = handler2;
                    PluginSettings value2 = SymbolStream.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<PluginSettings>(ref this.magnetoClientConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                PluginSettings handler;
                PluginSettings handler2 = this.magnetoClientConnectionChanged;
                do {
                    handler = handler2;
                    PluginSettings value2 = SymbolStream.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<PluginSettings>(ref this.magnetoClientConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private DirectoryProvider sentinelClientConnectionChanged;
        
        /// <summary>
        /// DirectoryProvider handlers, rebuilt through OptionsTree.PublishGroup. Removing a handler
        /// that was never added makes Delegate.Remove return the current list unchanged, but that
        /// list still passes through the helper and the exchange.
        /// </summary>
        public event DirectoryProvider SentinelClientConnectionChanged {
            add {
                DirectoryProvider handler;
                DirectoryProvider handler2 = this.sentinelClientConnectionChanged;
                do {
                    handler = handler2;
                    DirectoryProvider value2 = OptionsTree.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DirectoryProvider>(ref this.sentinelClientConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                DirectoryProvider handler;
                DirectoryProvider handler2 = this.sentinelClientConnectionChanged;
                do {
                    handler = handler2;
                    DirectoryProvider value2 = OptionsTree.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DirectoryProvider>(ref this.sentinelClientConnectionChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private OptionsDictionary sentinelOfflineNotification;
        
        /// <summary>
        /// OptionsDictionary handlers, rebuilt through AssemblyStack.PublishGroup.
        /// </summary>
        public event OptionsDictionary SentinelOfflineNotification {
            add {
                OptionsDictionary handler;
                OptionsDictionary handler2 = this.sentinelOfflineNotification;
                do {
                    handler = handler2;
                    OptionsDictionary value2 = AssemblyStack.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<OptionsDictionary>(ref this.sentinelOfflineNotification, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                OptionsDictionary handler;
                OptionsDictionary handler2 = this.sentinelOfflineNotification;
                do {
                    handler = handler2;
                    OptionsDictionary value2 = AssemblyStack.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<OptionsDictionary>(ref this.sentinelOfflineNotification, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private AspectService sentinelLndDeviceDataReceived;
        
        /// <summary>
        /// AspectService handlers, rebuilt through XmlFileHelper.PublishGroup.
        /// </summary>
        public event AspectService SentinelLndDeviceDataReceived {
            add {
                AspectService handler;
                AspectService handler2 = this.sentinelLndDeviceDataReceived;
                do {
                    handler = handler2;
                    AspectService value2 = XmlFileHelper.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<AspectService>(ref this.sentinelLndDeviceDataReceived, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                AspectService handler;
                AspectService handler2 = this.sentinelLndDeviceDataReceived;
                do {
                    handler = handler2;
                    AspectService value2 = XmlFileHelper.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<AspectService>(ref this.sentinelLndDeviceDataReceived, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private ViewList magHubProtocolConfigured;
        
        /// <summary>
        /// ViewList handlers, rebuilt through EditorResolver.PublishGroup.
        /// </summary>
        public event ViewList MagHubProtocolConfigured {
            add {
                ViewList handler;
                ViewList handler2 = this.magHubProtocolConfigured;
                do {
                    handler = handler2;
                    ViewList value2 = EditorResolver.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ViewList>(ref this.magHubProtocolConfigured, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                ViewList handler;
                ViewList handler2 = this.magHubProtocolConfigured;
                do {
                    handler = handler2;
                    ViewList value2 = EditorResolver.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ViewList>(ref this.magHubProtocolConfigured, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private ToolboxInfo magHubMessageNeedsDisplayed;
        
        /// <summary>
        /// ToolboxInfo handlers, rebuilt through PackageEventArgs.PublishGroup.
        /// </summary>
        public event ToolboxInfo MagHubMessageNeedsDisplayed {
            add {
                ToolboxInfo handler;
                ToolboxInfo handler2 = this.magHubMessageNeedsDisplayed;
                do {
                    handler = handler2;
                    ToolboxInfo value2 = PackageEventArgs.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ToolboxInfo>(ref this.magHubMessageNeedsDisplayed, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                ToolboxInfo handler;
                ToolboxInfo handler2 = this.magHubMessageNeedsDisplayed;
                do {
                    handler = handler2;
                    ToolboxInfo value2 = PackageEventArgs.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<ToolboxInfo>(ref this.magHubMessageNeedsDisplayed, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private TemplateService cloudConnectEnabled;
        
        /// <summary>
        /// TemplateService handlers, rebuilt through DatabaseHelper.PublishGroup.
        /// </summary>
        public event TemplateService CloudConnectEnabled {
            add {
                TemplateService handler;
                TemplateService handler2 = this.cloudConnectEnabled;
                do {
                    handler = handler2;
                    TemplateService value2 = DatabaseHelper.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<TemplateService>(ref this.cloudConnectEnabled, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                TemplateService handler;
                TemplateService handler2 = this.cloudConnectEnabled;
                do {
                    handler = handler2;
                    TemplateService value2 = DatabaseHelper.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<TemplateService>(ref this.cloudConnectEnabled, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private TreeNodeType agentEnablementChanged;
        
        /// <summary>
        /// TreeNodeType handlers, rebuilt through OptionsCollection.PublishGroup.
        /// </summary>
        public event TreeNodeType AgentEnablementChanged {
            add {
                TreeNodeType handler;
                TreeNodeType handler2 = this.agentEnablementChanged;
                do {
                    handler = handler2;
                    TreeNodeType value2 = OptionsCollection.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<TreeNodeType>(ref this.agentEnablementChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                TreeNodeType handler;
                TreeNodeType handler2 = this.agentEnablementChanged;
                do {
                    handler = handler2;
                    TreeNodeType value2 = OptionsCollection.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<TreeNodeType>(ref this.agentEnablementChanged, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        private DiskLayout cloudConnectExceptionEvent;
        
        /// <summary>
        /// DiskLayout handlers, rebuilt through AssistantLoader.PublishGroup, using the same
        /// lock-free loop as the other events.
        /// </summary>
        public event DiskLayout CloudConnectExceptionEvent {
            add {
                DiskLayout handler;
                DiskLayout handler2 = this.cloudConnectExceptionEvent;
                do {
                    handler = handler2;
                    DiskLayout value2 = AssistantLoader.PublishGroup(System.Delegate.Combine(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DiskLayout>(ref this.cloudConnectExceptionEvent, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
            remove {
                DiskLayout handler;
                DiskLayout handler2 = this.cloudConnectExceptionEvent;
                do {
                    handler = handler2;
                    DiskLayout value2 = AssistantLoader.PublishGroup(System.Delegate.Remove(handler, value));
                    handler2 = System.Threading.Interlocked.CompareExchange<DiskLayout>(ref this.cloudConnectExceptionEvent, value2, handler);
                }
                while ((object)handler2 != (object)handler);
            }
        }
        
        /// <summary>
        /// Static, so one storage reference is shared by every instance of the class; replacing it
        /// through SettingStorage affects all of them at once.
        /// </summary>
        private static global::Seldevel.Settings.SettingStorage settingStorage;
        
        private FormEventArgs dnsResolver;
        
        private StubDesigner setExceptionBundleSystemStates;
        
        /// <summary>
        /// readonly, so the collection reference is fixed after construction, though its contents
        /// may still change.
        /// </summary>
        private readonly HostStatDefCollection formCollection;
        
        /// <summary>
        /// Per-instance and readonly, separate from the static settingStorage; the two can refer to
        /// different objects.
        /// </summary>
        private readonly global::Seldevel.Settings.SettingStorage localSettingStorage;
        
        /// <summary>
        /// Public static read with a private setter, so only code in this class can replace the
        /// shared storage, and any instance doing so changes it for the others.
        /// </summary>
        public static global::Seldevel.Settings.SettingStorage SettingStorage {
            get {
                return settingStorage;
            }
            private set {
                settingStorage = value;
            }
        }
        
        /// <summary>
        /// Plain get and set over dnsResolver with no validation, so any caller may replace it,
        /// null included.
        /// </summary>
        public FormEventArgs DnsResolver {
            get {
                return dnsResolver;
            }
            set {
                dnsResolver = value;
            }
        }
        
        /// <summary>
        /// Plain get and set over setExceptionBundleSystemStates; any caller may replace the value,
        /// null included, and the class is not notified.
        /// </summary>
        public StubDesigner SetExceptionBundleSystemStates {
            get {
                return setExceptionBundleSystemStates;
            }
            set {
                setExceptionBundleSystemStates = value;
            }
        }
        
        /// <summary>
        /// readonly, so the reference is fixed once construction finishes.
        /// </summary>
        private readonly ToolboxStream toolboxStream;
        
        /// <summary>
        /// Factory delegate that stays null until assigned; invoking it while null would throw.
        /// </summary>
        private System.Func<MethodScope> methodScopeFactory;
        
        /// <summary>
        /// Assignment replaces the delegate outright rather than combining with it, so only the
        /// last assigned function is kept.
        /// </summary>
        public System.Func<Seldevel.Licensing.LicenseStatusMode> EffectiveMode {
            get {
                return effectiveMode;
            }
            set {
                effectiveMode = value;
            }
        }
        
        /// <summary>
        /// Same replace-on-assign rule as EffectiveMode; a caller must assign it before anything
        /// invokes it.
        /// </summary>
        public System.Func<EditorManager> GetCurrentLicense {
            get {
                return getCurrentLicense;
            }
            set {
                getCurrentLicense = value;
            }
        }
        
        /// <summary>
        /// A plain Dictionary, unlike the ConcurrentDictionary fields below, so concurrent writers
        /// to progressInfos or outlineStreams need outside synchronization.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Seldevel.Model.ProgressInfo> progressInfos;
        
        /// <summary>
        /// String-keyed like progressInfos, and under the same single-writer rule.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, OutlineStream> outlineStreams;
        
        private DeviceStack deviceStack;
        
        private TreeNodeTable treeNodeTable;
        
        /// <summary>
        /// Holds BitmapProvider items in a plain List; order is insertion order, and concurrent
        /// changes need outside locking.
        /// </summary>
        private System.Collections.Generic.List<BitmapProvider> bitmapProviderList;
        
        /// <summary>
        /// A second AutoResetEvent, separate from resetEvent, so a Set on one never releases a
        /// thread waiting on the other.
        /// </summary>
        private AutoResetEvent signalEvent;
        
        /// <summary>
        /// Raises DeleteVector with the given exception when at least one handler is attached; with
        /// none attached, the call does nothing. A handler that throws stops the remaining handlers
        /// in the list and passes the exception to this method's caller.
        /// </summary>
        private void FreeSelection(Exception exception)
        {
            if ((this.deleteVector != null))
            {
                this.deleteVector(exception);
            }
        }
        
        /// <summary>
        /// Raises SaveTextFile, not SaveServer. It copies the field into a local first, so the null
        /// check and the call use the same delegate even if another thread removes the last handler
        /// in between; with no handlers it returns without doing anything.
        /// </summary>
        private void GenerateEditor(Exception exception)
        {
            System.Action<Exception> handler = this.saveTextFile;
            if ((handler == null))
            {
                return;
            }
            handler(exception);
        }
        
        /// <summary>
        /// Protected and virtual, so a subclass can replace this routing. IncreasePlugin handlers
        /// run for every trace event; ResolveBitmap handlers run only when e.TraceComplete is true.
        /// With a null e, IncreasePlugin handlers run first, and then reading TraceComplete throws
        /// a NullReferenceException.
        /// </summary>
        protected virtual void PublishGroup(Seldevel.Model.ITraceEventArgs e)
        {
            if ((this.increasePlugin != null))
            {
                this.increasePlugin(e);
            }
            // Example: for an event with TraceComplete false, only IncreasePlugin handlers run;
            // for one with TraceComplete true, IncreasePlugin handlers run first and then
            // ResolveBitmap handlers, in that order.
            if (e.TraceComplete)
            {
                if ((this.resolveBitmap != null))
                {
                    this.resolveBitmap(e);
                }
                return;
            }
        }
        
        /// <summary>
        /// ConcurrentDictionary lets several threads read and write BitmapProvider entries by
        /// string key without a lock; this field is not readonly, so the whole dictionary can be
        /// swapped.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, BitmapProvider> bitmapProviders;
        
        /// <summary>
        /// readonly, unlike bitmapProviders, so the dictionary object is fixed for the instance's
        /// lifetime, while entries can still be added and removed concurrently.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, BitmapProvider> pendingBitmapProviders;
    }
}
