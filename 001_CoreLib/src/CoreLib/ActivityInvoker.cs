/*
 * Declares what a session-like object exposes: string and long identifier pairs, collector,
 * persistence and dynamic DNS modes, three events, and many calls keyed by a TreeNodeInvoker and
 * Hosts pair that query or store ProcessEditor and ActivityConverter values.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CoreLib
{
    public interface ActivityInvoker
    {
        /// <summary>
        /// Raised with the ProjectEditor delegate's arguments: missing route IDs, failed sample set
        /// loads, a deleted count and deletion exceptions.
        /// </summary>
        event ProjectEditor PublishGroup;

        /// <summary>
        /// Read-only integer key; unlike the other identifiers it has no setter.
        /// </summary>
        int DbID { get; }
        string SessionID { get; set; }
        /// <summary>
        /// Long counterpart to SessionID; SentinelID and HubSentinelID follow the same string and
        /// long pairing.
        /// </summary>
        long HubSessionID { get; set; }
        string SentinelID { get; set; }
        long HubSentinelID { get; set; }
        string MagnetoID { get; set; }
        CollectorMode CollectorMode { get; set; }
        /// <summary>
        /// Read-only here; AllocateFile is the member that takes a SessionPersistenceMode.
        /// </summary>
        SessionPersistenceMode PersistenceMode { get;  }

        /// <summary>
        /// Parameterless event, whereas NavigateControl passes a single ProcessEditor to its
        /// handlers.
        /// </summary>
        event Action QuoteDrive;
        event Action<ProcessEditor> NavigateControl;

        void AllocateFile(SessionPersistenceMode colorInstance);
        /// <summary>
        /// When the caller omits rootNode it defaults to true.
        /// </summary>
        bool FindXmlFile(TreeNodeInvoker colorInstance, Hosts nextAddress, bool rootNode = true);
        /// <summary>
        /// Read-only; DisableDatabase is the member that accepts a DynamicDnsMode value.
        /// </summary>
        DynamicDnsMode DynamicDnsMode { get; }
        void DisableDatabase(DynamicDnsMode colorInstance);
        void UncheckPane(bool colorInstance);
        bool FinalHopOnly { get; }
        int AdHocLoadCycles { get; }
        string OriginalTarget { get; set; }
        void QuoteBookmark(TreeNodeInvoker colorInstance, Hosts nextAddress, ProgressInfo rootNode);
        void UnregisterPlugin();
        void FindAssistant(ActivityConverter colorInstance, TreeNodeInvoker nextAddress, Hosts rootNode);
        void CloseComponent(ProcessEditor colorInstance, TreeNodeInvoker nextAddress, Hosts rootNode, long nameAvailable);
        void ClearMenuItem(ProcessEditor colorInstance, TreeNodeInvoker nextAddress, Hosts rootNode);
        /// <summary>
        /// Overload chosen by two long bounds plus an int and returns a plain array; the DateTime
        /// overload returns an ArraySegment instead.
        /// </summary>
        ProcessEditor[] SearchBookmark(TreeNodeInvoker colorInstance, Hosts nextAddress, long rootNode, long nameAvailable, int queryHandle);
        ArraySegment<ProcessEditor> SearchBookmark(TreeNodeInvoker colorInstance, Hosts nextAddress, DateTime rootNode, DateTime nameAvailable);
        /// <summary>
        /// Hands back two DateTime values through out parameters; the other overload takes a
        /// DirectoryType instead.
        /// </summary>
        void IncreasePlugin(TreeNodeInvoker colorInstance, Hosts nextAddress, out DateTime rootNode, out DateTime nameAvailable);
        void IncreasePlugin(TreeNodeInvoker colorInstance, Hosts nextAddress, DirectoryType rootNode);
        ActivityConverter ResolveBitmap(TreeNodeInvoker colorInstance, Hosts nextAddress, long rootNode);
        List<ActivityConverter> ClearIcon(TreeNodeInvoker colorInstance, Hosts nextAddress, int rootNode);
        /// <summary>
        /// Loads a time range plus a number of samples before it, up to a maximum (negative: no
        /// limit).
        /// </summary>
        void DeleteVector(TreeNodeInvoker colorInstance, Hosts nextAddress, DateTime rootNode, DateTime nameAvailable, int queryHandle = 0, int versionHeader = -1);
        void SaveServer(Hosts colorInstance);
        /// <summary>
        /// Takes a single DateTime, while FormatImage takes two DateTime values for the same node
        /// and hosts.
        /// </summary>
        ActivityConverter SaveTextFile(TreeNodeInvoker colorInstance, Hosts nextAddress, DateTime rootNode);
        void FormatImage(TreeNodeInvoker colorInstance, Hosts nextAddress, DateTime rootNode, DateTime nameAvailable);
        void FreeSelection(OutlineDictionary colorInstance);
        void GenerateEditor(int colorInstance);
        void EnableVector();
        void GenerateServer();
        bool DisposeProcess { get; }
        void DeleteBitmap(ViewScope colorInstance);
        SymbolStack AggregateSampleRequests { get; }
        void ListDevice();
        void SelectMenuItem(TreeNodeInvoker colorInstance, List<ProcessEditor> nextAddress);
        void ProcessView();
        /// <summary>
        /// Pairs a long with an ExceptionBundle; RegisterComponent returns ExceptionBundle items as
        /// a list.
        /// </summary>
        void FindAction(long colorInstance, ExceptionBundle nextAddress);
        List<ExceptionBundle> RegisterComponent();
        void CloseServer();
        void IncreasePane(long colorInstance);
    }
}
