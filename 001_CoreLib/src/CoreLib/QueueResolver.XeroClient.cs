/*
 * Runs a set of asynchronous requests against the owner QueueResolver's hub service and its
 * Magneto client, each as a state machine that hands its outcome to its own builder's task. Each
 * machine does its setup and issues its call when state is anything but 0. If the awaiter is not
 * yet complete, it saves the awaiter, sets state 0 and registers itself as the continuation. On
 * resume it takes back the saved awaiter, clears the field and sets state -1 before reading the
 * result. Shared state is the owner's magHubService and agentEnablementChanged, plus the server
 * and MagHub client settings read and saved through SettingStorage; sentinel list changes to the
 * client settings are made under a lock on the settings object. Two small classes hold a value for
 * a predicate that filters providers or incoming reply messages.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using AngleSharp.Common;
using MagHubShared;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace CoreLib;

public partial class QueueResolver
{
    /// <summary>
    /// Links this agent to a cloud configuration. If PathCollection.PublishGroup returns true for
    /// the config's link ID and the stored AgentLinkID, it finishes without changing anything.
    /// Otherwise it fetches the auto-sentinel link for the config, applies it, stores the agent
    /// name and link ID in server settings and raises agentEnablementChanged with Enabled true.
    /// </summary>
    private struct DomainEventArgs : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        /// <summary>
        /// Any value other than 0 makes MoveNext start from the beginning, 0 means resume after the
        /// link fetch, and -2 is set once the builder holds a result or an exception.
        /// </summary>
        public int state;

        /// <summary>
        /// Supplies the task the caller awaits; SetResult or SetException on it ends the run.
        /// </summary>
        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;

        public CloudConnectAgentConfig config;

        public QueueResolver owner;

        /// <summary>
        /// Keeps the pending fetch awaiter across the suspension so the resumed MoveNext can read
        /// its result.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<string> linkAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            try
            {
                // Starts false so that a resumed run, which skips the PublishGroup check, still
                // goes on to read the link result below.
                bool alreadyLinked = false;
                System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;
                if (currentState != 0)
                {
                    // The check runs only on first entry. When it returns true the awaiter is left
                    // default and the block at the next step is skipped, so no settings are saved
                    // and no event is raised.
                    alreadyLinked = PathCollection.PublishGroup(config.ConfigLinkID, SettingStorage.GetServerSettings().CloudServerSettings.AgentLinkID);
                    if (alreadyLinked)
                    {
                        awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                    }
                    else
                    {
                        awaiter = queueResolver.magHubService.GetAutoSentinelLinkFromConfig(config).GetAwaiter();
                        // A pending fetch makes MoveNext return with the task still incomplete;
                        // the builder calls MoveNext again with state 0 once the fetch finishes.
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            linkAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                }
                else
                {
                    // Resume path: the saved awaiter is moved into a local and the field reset so
                    // the machine no longer references it.
                    awaiter = linkAwaiter;
                    linkAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                if (!alreadyLinked)
                {
                    string link = awaiter.GetResult();
                    // A null or empty link counts as failure; the exception is caught below and
                    // faults the task before any setting is written.
                    if (string.IsNullOrEmpty(link))
                    {
                        throw new Exception(Resources.UI_ERROR_9741);
                    }
                    // This runs before the settings save, so if UseMagHubConfigUrl throws, the
                    // stored agent name and link ID keep their old values.
                    queueResolver.UseMagHubConfigUrl(link, false);
                    // Settings are read again here and the whole object is saved after the two
                    // fields change.
                    ServerSettings serverSettings = SettingStorage.GetServerSettings();
                    CloudServerSettings cloudServerSettings = serverSettings.CloudServerSettings;
                    cloudServerSettings.AgentName = config.AgentName;
                    cloudServerSettings.AgentLinkID = config.ConfigLinkID;
                    SettingStorage.SaveServerSettings(serverSettings);
                    // Subscribers are notified only after the save succeeds; with no subscriber
                    // the null-conditional skips the call.
                    queueResolver.agentEnablementChanged?.Invoke(new AgentEnablementChangedArgs
                    {
                        Enabled = true
                    });
                }
            }
            catch (Exception exception)
            {
                // Any exception from the check, the fetch, the URL update or the save ends as a
                // faulted task instead of escaping MoveNext.
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult();
        }

        /// <summary>
        /// Lets the builder keep the boxed instance of this struct that it resumes.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Carries a session snapshot into the Matches predicate.
    /// </summary>
    private sealed class ConfigSite
    {
        public ISessionSnapshot? snapshot;

        /// <summary>
        /// True only for a provider in Magneto collector mode whose UncheckPane equals the
        /// snapshot's HubSessionID. Other modes return false without touching the snapshot, so
        /// snapshot must be set before a Magneto provider is tested.
        /// </summary>
        internal bool Matches(BitmapProvider provider)
        {
            if (provider.CollectorMode == CollectorMode.Magneto)
            {
                return provider.UncheckPane == snapshot!.HubSessionID;
            }
            return false;
        }
    }

    /// <summary>
    /// Fetches the cluster's sentinels, converts and sorts them by name, and replaces the sentinel
    /// list stored in MagHub client settings. The result is null when there is no hub service or
    /// Magneto client, or when the call returns a null array; in those cases the stored list is
    /// left alone.
    /// </summary>
    private struct PathInfo : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        /// <summary>
        /// Completes with the sorted list, or with null in the cases described for this machine.
        /// </summary>
        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<IEnumerable<ClientSentinelInfo>?> builder;

        public QueueResolver owner;

        /// <summary>
        /// Keeps the pending GetClusterSentinels awaiter across the suspension.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo[]> sentinelsAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            IEnumerable<ClientSentinelInfo>? sentinels;
            try
            {
                // Starts false so a resumed run reads the awaited result; set true only when no
                // client exists on first entry.
                bool noClient = false;
                System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo[]> awaiter;
                if (currentState != 0)
                {
                    // A missing hub service or Magneto client is not an error here: it gives a
                    // null result instead of an exception, unlike the request-sending machines
                    // further down.
                    MagHubClient.MagnetoClient? magnetoClient = queueResolver.magHubService?.MagnetoClient;
                    if (magnetoClient == null)
                    {
                        noClient = true;
                        awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo[]>);
                    }
                    else
                    {
                        awaiter = magnetoClient.GetClusterSentinels().GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            sentinelsAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                }
                else
                {
                    awaiter = sentinelsAwaiter;
                    sentinelsAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo[]>);
                    state = -1;
                }

                if (noClient)
                {
                    sentinels = null;
                }
                else
                {
                    SentinelInfo[] sentinelInfos = awaiter.GetResult();
                    // A null array gives a null list, not an empty one, which is what skips the
                    // settings update below.
                    List<ClientSentinelInfo>? list = sentinelInfos?.Select((SentinelInfo si) => ClientSentinelInfo.FromSentinelInfo(si)).ToList();
                    if (list != null)
                    {
                        // Sorts with the default comparer for Name; for example names "b", "a",
                        // "c" come out as "a", "b", "c".
                        list = list.OrderBy((ClientSentinelInfo ui) => ui.Name).ToList();
                        MagHubClientSettings magHubClientSettings = SettingStorage.GetMagHubClientSettings();
                        // Clear, refill and save run under a lock on the settings object.
                        // MethodResolver takes the same lock when adding one sentinel, so on a
                        // shared instance a single add cannot land between the clear and the save.
                        lock (magHubClientSettings)
                        {
                            magHubClientSettings.SentinelInfos.Clear();
                            magHubClientSettings.SentinelInfos.AddRange(list);
                            SettingStorage.SaveMagHubClientSettings(magHubClientSettings);
                        }
                    }
                    // An empty array gives an empty list, which still clears the stored list and
                    // completes with zero entries.
                    sentinels = list;
                }
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(sentinels);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Counts the sentinels returned by the owner's GetSentinels. A null result counts as 0 rather
    /// than failing; for example, three returned sentinels give 3.
    /// </summary>
    private struct NodeInvoker : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<int> builder;

        public QueueResolver owner;

        /// <summary>
        /// Keeps the pending GetSentinels awaiter across the suspension.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<IEnumerable<ClientSentinelInfo>?> sentinelsAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            int count;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<IEnumerable<ClientSentinelInfo>?> awaiter;
                if (currentState != 0)
                {
                    awaiter = queueResolver.GetSentinels().GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        sentinelsAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = sentinelsAwaiter;
                    sentinelsAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<IEnumerable<ClientSentinelInfo>?>);
                    state = -1;
                }
                IEnumerable<ClientSentinelInfo>? sentinels = awaiter.GetResult();
                if (sentinels == null)
                {
                    count = 0;
                }
                else
                {
                    // Enumerable.Count enumerates the sequence once, unless it is a collection
                    // that reports its own count.
                    count = Enumerable.Count(sentinels);
                }
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(count);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Holds the outgoing request so Matches can test each incoming accepted message against it.
    /// </summary>
    private sealed class ProcessFactory
    {
        /// <summary>
        /// Must be assigned before Matches is used, since Matches reads its RequestGuid.
        /// </summary>
        public LndRequestMessage request = null!;

        /// <summary>
        /// Passes the reply's RequestGuid and the request's RequestGuid to
        /// PathCollection.PublishGroup and uses its answer as the match.
        /// </summary>
        internal bool Matches(LndRequestAcceptedMessage accepted)
        {
            return PathCollection.PublishGroup(accepted.RequestGuid, request.RequestGuid);
        }
    }

    /// <summary>
    /// Sends an LndRequestMessage to one sentinel with the chosen protocol flags and waits for a
    /// matching LndRequestAcceptedMessage. The result is true whenever the machine completes
    /// normally; every failure, including a missing client, surfaces as an exception instead.
    /// </summary>
    private struct DeploymentEditor : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool> builder;

        public QueueResolver owner;

        /// <summary>
        /// Identifies the target sentinel in the outgoing request.
        /// </summary>
        public long sentinelId;

        /// <summary>
        /// Copied into the request and used by ProcessFactory.Matches to pick out the reply.
        /// </summary>
        public string requestGuid;

        /// <summary>
        /// The four flags map one to one onto the request's UseProtocolArp, UseProtocolSsdp,
        /// UseProtocolSubnetPing and UseProtocolZeroconf.
        /// </summary>
        public bool useArp;

        public bool useSsdp;

        public bool useSubnetPing;

        public bool useZeroconf;

        private System.Runtime.CompilerServices.TaskAwaiter<LndRequestAcceptedMessage> acceptedAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            bool accepted;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<LndRequestAcceptedMessage> awaiter;
                if (currentState != 0)
                {
                    // A fresh ProcessFactory per call binds the reply predicate to this request's
                    // guid only.
                    ProcessFactory processFactory = new ProcessFactory();
                    MagHubClient.MagnetoClient? magnetoClient = queueResolver.magHubService?.MagnetoClient;
                    if (magnetoClient == null)
                    {
                        // Unlike PathInfo, a missing client here is an error that faults the task.
                        throw new Exception(Resources.UI_ERROR_1010);
                    }
                    processFactory.request = new LndRequestMessage
                    {
                        SentinelID = sentinelId,
                        MagnetoUniqueID = magnetoClient.MagnetoUniqueID,
                        RequestGuid = requestGuid,
                        UseProtocolArp = useArp,
                        UseProtocolSsdp = useSsdp,
                        UseProtocolSubnetPing = useSubnetPing,
                        UseProtocolZeroconf = useZeroconf
                    };
                    // Waits for a reply that Matches accepts, under a token cancelled after 10
                    // seconds; how expiry of that token surfaces is decided by
                    // SendMessageWithExpectedResponse.
                    awaiter = magnetoClient.SendMessageWithExpectedResponse<LndRequestAcceptedMessage>(new CancellationTokenSource(TimeSpan.FromSeconds(10.0)).Token, processFactory.request, processFactory.Matches).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        acceptedAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = acceptedAwaiter;
                    acceptedAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<LndRequestAcceptedMessage>);
                    state = -1;
                }
                // The reply's contents are not used; reaching this point is what sets the result
                // to true.
                awaiter.GetResult();
                accepted = true;
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(accepted);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Posts an LndStopMessage for the given sentinel and request guid to the Magneto client's
    /// outbox queue without waiting for any reply. The result is the queue's SendAsync result,
    /// which for a Dataflow target is false when the message is declined.
    /// </summary>
    private struct ProcessDesigner : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<bool> builder;

        public QueueResolver owner;

        public long sentinelId;

        public string requestGuid;

        /// <summary>
        /// Keeps the pending SendAsync awaiter across the suspension.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<bool> sendAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            bool sent;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter;
                if (currentState != 0)
                {
                    MagHubClient.MagnetoClient? magnetoClient = queueResolver.magHubService?.MagnetoClient;
                    if (magnetoClient == null)
                    {
                        // A missing hub service or client faults the task with the same error as
                        // DeploymentEditor.
                        throw new Exception(Resources.UI_ERROR_1010);
                    }
                    LndStopMessage lndStopMessage = new LndStopMessage
                    {
                        SentinelID = sentinelId,
                        MagnetoUniqueID = magnetoClient.MagnetoUniqueID,
                        RequestGuid = requestGuid
                    };
                    awaiter = magnetoClient.MagnetoMessageOutboxQueue.SendAsync<object>(lndStopMessage).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        sendAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = sendAwaiter;
                    sendAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
                    state = -1;
                }
                // True means only that the outbox accepted the message, not that the sentinel
                // acted on it.
                sent = awaiter.GetResult();
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(sent);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Creates a sentinel with the given name, converts the reply, appends it to the stored
    /// sentinel list, saves the settings and completes with the converted info.
    /// </summary>
    private struct MethodResolver : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<ClientSentinelInfo> builder;

        public QueueResolver owner;

        public string sentinelName;

        /// <summary>
        /// Keeps the pending CreateSentinel awaiter across the suspension.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo> createAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            ClientSentinelInfo created;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo> awaiter;
                if (currentState != 0)
                {
                    Task<SentinelInfo>? createTask = queueResolver.magHubService?.MagnetoClient?.CreateSentinel(sentinelName);
                    awaiter = createTask.GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        createAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = createAwaiter;
                    createAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<SentinelInfo>);
                    state = -1;
                }
                // Conversion and saving happen only after CreateSentinel succeeds, so a failed
                // create leaves the stored list unchanged.
                ClientSentinelInfo clientSentinelInfo = ClientSentinelInfo.FromSentinelInfo(awaiter.GetResult());
                MagHubClientSettings magHubClientSettings = SettingStorage.GetMagHubClientSettings();
                // Uses the same lock object as PathInfo's list replacement so the add and the save
                // are not split by a concurrent refresh on the same instance.
                lock (magHubClientSettings)
                {
                    // Appended at the end without sorting or checking for an existing entry, so
                    // the stored list keeps this order until PathInfo replaces it.
                    magHubClientSettings.SentinelInfos.Add(clientSentinelInfo);
                    SettingStorage.SaveMagHubClientSettings(magHubClientSettings);
                }
                created = clientSentinelInfo;
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(created);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Deletes the sentinel identified by sentinelKey through the Magneto client. Nothing in the
    /// stored settings is removed here.
    /// </summary>
    private struct StubInfo : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;

        public QueueResolver owner;

        public string sentinelKey;

        /// <summary>
        /// Keeps the pending DeleteSentinel awaiter across the suspension.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter deleteAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter awaiter;
                if (currentState != 0)
                {
                    // The two checks raise different errors, one for no hub service and one for a
                    // hub service without a Magneto client.
                    if (queueResolver.magHubService == null)
                    {
                        throw new Exception(Resources.UI_ERROR_778);
                    }
                    if (queueResolver.magHubService.MagnetoClient == null)
                    {
                        throw new Exception(Resources.UI_ERROR_244);
                    }
                    awaiter = queueResolver.magHubService.MagnetoClient.DeleteSentinel(sentinelKey).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        deleteAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = deleteAwaiter;
                    deleteAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter);
                    state = -1;
                }
                // Rethrows any failure from the delete so it reaches the catch and faults the
                // task.
                awaiter.GetResult();
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult();
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Fetches one sentinel's info together with two session counts and packs them into a
    /// SentinelInfoWithSessionCounts.
    /// </summary>
    private struct TextFileOptions : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<SentinelInfoWithSessionCounts> builder;

        public QueueResolver owner;

        public long sentinelId;

        /// <summary>
        /// Keeps the pending GetSentinelInfo awaiter, whose result is a tuple of two counts and the
        /// raw info.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<(int allSessions, int associatedSessions, SentinelInfo si)> infoAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            SentinelInfoWithSessionCounts info;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<(int allSessions, int associatedSessions, SentinelInfo si)> awaiter;
                if (currentState != 0)
                {
                    if (queueResolver.magHubService == null)
                    {
                        throw new Exception(Resources.UI_ERROR_778);
                    }
                    if (queueResolver.magHubService.MagnetoClient == null)
                    {
                        throw new Exception(Resources.UI_ERROR_244);
                    }
                    awaiter = queueResolver.magHubService.MagnetoClient.GetSentinelInfo(sentinelId).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        infoAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = infoAwaiter;
                    infoAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<(int allSessions, int associatedSessions, SentinelInfo si)>);
                    state = -1;
                }
                (int allSessions, int associatedSessions, SentinelInfo si) sentinelInfo = awaiter.GetResult();
                // Copies the tuple field by field; for example (12, 3, info) gives AllSessions 12,
                // AssociatedSessions 3 and the converted info.
                info = new SentinelInfoWithSessionCounts
                {
                    AllSessions = sentinelInfo.allSessions,
                    AssociatedSessions = sentinelInfo.associatedSessions,
                    Info = ClientSentinelInfo.FromSentinelInfo(sentinelInfo.si)
                };
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(info);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Sends a magic link to recipient with the given context and completes with the reply's
    /// message text only.
    /// </summary>
    private struct DriveResolver : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

        public QueueResolver owner;

        /// <summary>
        /// Passed unchanged as the first argument of SendMagicLink.
        /// </summary>
        public string recipient;

        public string context;

        /// <summary>
        /// Keeps the pending SendMagicLink awaiter, whose result pairs a success flag with a
        /// message.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<(bool success, string message)> sendAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            string message;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<(bool success, string message)> awaiter;
                if (currentState != 0)
                {
                    if (queueResolver.magHubService == null)
                    {
                        throw new Exception(Resources.UI_ERROR_778);
                    }
                    if (queueResolver.magHubService.MagnetoClient == null)
                    {
                        throw new Exception(Resources.UI_ERROR_244);
                    }
                    awaiter = queueResolver.magHubService.MagnetoClient.SendMagicLink(recipient, context).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        sendAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = sendAwaiter;
                    sendAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<(bool success, string message)>);
                    state = -1;
                }

                (bool success, string message) sendResult = awaiter.GetResult();
                // The success flag is dropped, so a send reported as unsuccessful still completes
                // normally and only its message shows what happened.
                message = sendResult.message;
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }

            state = -2;
            builder.SetResult(message);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Builds a display label from the auto-sentinel config link by taking the text after its last
    /// '/' and formatting it into UI_LABEL_286.
    /// </summary>
    private struct WindowToken : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

        public QueueResolver owner;

        /// <summary>
        /// Keeps the pending GetAutoSentinelConfigLink awaiter across the suspension.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<string> linkAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            string label;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<string> awaiter;
                if (currentState != 0)
                {
                    awaiter = queueResolver.GetAutoSentinelConfigLink().GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        linkAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = linkAwaiter;
                    linkAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<string>);
                    state = -1;
                }
                string link = awaiter.GetResult();
                // For "x/y/abc" LastIndexOf gives 3 and the text is "abc"; with no '/' it gives
                // -1, so the whole string is used.
                string text = link.Substring(link.LastIndexOf('/') + 1);
                label = string.Format(Resources.UI_LABEL_286, text);
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(label);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }

    private partial struct MemoryManager : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        /// <summary>
        /// Any value other than 0 starts the run, 0 resumes after the link fetch, and -2 marks it
        /// finished.
        /// </summary>
        public int state;

        public System.Runtime.CompilerServices.AsyncTaskMethodBuilder<string> builder;

        public QueueResolver owner;

        /// <summary>
        /// Keeps the pending link awaiter, whose result pairs a success flag with either the link
        /// or an error text.
        /// </summary>
        private System.Runtime.CompilerServices.TaskAwaiter<(bool success, string result)> linkAwaiter;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int currentState = state;
            QueueResolver queueResolver = owner;
            string link;
            try
            {
                System.Runtime.CompilerServices.TaskAwaiter<(bool success, string result)> awaiter;
                if (currentState != 0)
                {
                    Task<(bool success, string result)>? linkTask = queueResolver.magHubService?.MagnetoClient?.GetAutoSentinelConfigLink();
                    awaiter = linkTask.GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        state = 0;
                        linkAwaiter = awaiter;
                        builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = linkAwaiter;
                    linkAwaiter = default(System.Runtime.CompilerServices.TaskAwaiter<(bool success, string result)>);
                    state = -1;
                }
                (bool success, string result) linkResult = awaiter.GetResult();
                // An unsuccessful reply becomes an exception whose message is the returned text;
                // for example (false, "t") faults the task with "t", while (true, "a/b") completes
                // with "a/b".
                if (!linkResult.success)
                {
                    throw new Exception(linkResult.result);
                }
                link = linkResult.result;
            }
            catch (Exception exception)
            {
                // Every exception, including the one thrown just above, ends as a faulted task.
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult(link);
        }

        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
            builder.SetStateMachine(stateMachine);
        }
    }
}
