/*
 * Handles one device discovery request. The constructor starts a 20-second timeout and starts the
 * discovery engine. When the engine's PublishGroup task completes, QuoteDrive enables the scanners
 * the request names, turns each reported device into LndDeviceData, batches them every 500 ms,
 * keeps the newest entry per IP and posts each batch through the client. The timeout raises the
 * PublishGroup event. Dispose cancels a token whose callback, registered in QuoteDrive, releases
 * the subscription, the scanner and the timer.
 */
using MagHubClient;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;


namespace CoreLib
{
    class OutlineStream : IDisposable
    {
        private readonly LndRequestMessage Message;
        private readonly MethodScope Scanner;
        private readonly SentinelClient _Client;
        private readonly System.Threading.CancellationTokenSource DestCard = new System.Threading.CancellationTokenSource();
        private Action DiscoveryComplete;
        private IDisposable ControlService;

        public OutlineStream(LndRequestMessage message, SentinelClient client, MethodScope scanner)
        {
            Message = message;
            _Client = client;
            Scanner = scanner;
            AllocateFile();
            Scanner.DeviceDiscoveryEngine.QuoteDrive();
            // ContinueWith runs FindXmlFile whether the task completed, faulted or was canceled,
            // so the scan starts in every case; the task's result is never read.
            Task t = Scanner.DeviceDiscoveryEngine.PublishGroup.ContinueWith(FindXmlFile);
        }

        public event Action PublishGroup
        {
            add
            {
                // Lock-free add: the combined delegate is stored only if DiscoveryComplete still
                // holds the value it was built from; otherwise CompareExchange returns the newer
                // value and the loop rebuilds from it.
                Action current = DiscoveryComplete;
                Action previous;
                do
                {
                    previous = current;
                    Action combined = PcitureCollection.PublishGroup(System.Delegate.Combine(previous, value));
                    current = System.Threading.Interlocked.CompareExchange(ref DiscoveryComplete, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                // Same retry loop as add, so a removal never overwrites a concurrent add or
                // remove.
                Action current = DiscoveryComplete;
                Action previous;
                do
                {
                    previous = current;
                    Action reduced = PcitureCollection.PublishGroup(System.Delegate.Remove(previous, value));
                    current = System.Threading.Interlocked.CompareExchange(ref DiscoveryComplete, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        private void QuoteDrive()
        {
            //Enable the requested scanners
            Scanner.nameAvailable.PublishGroup = Message.UseProtocolArp;
            Scanner.colorInstance.PublishGroup = Message.UseProtocolSubnetPing;
            Scanner.rootNode.PublishGroup = Message.UseProtocolSsdp;
            Scanner.nextAddress.PublishGroup = Message.UseProtocolZeroconf;

            //No matter how many scans are asked for, we can only handle certain info for a device at a time,
            //so buffer them up and send all the adds at once
            IDisposable wfStatus = null;            
            // Time-based Buffer emits a list every 500 ms even when no device arrived, which is
            // why DotCount checks for an empty batch.
            wfStatus = System.Reactive.Linq.Observable.FromEvent<DiskInfo, ControlConverter>(
                    delegateInstance => Scanner.AllocateFile += delegateInstance,
                    delegateInstance => Scanner.AllocateFile -= delegateInstance)
                .Select(ServerInfo => new LndDeviceData
                {
                    IP = ServerInfo.Item.IPString,
                    Hostname = ServerInfo.Item.Hostname,
                    MacAddress = ServerInfo.Item.MacAddressString,
                    MacVendorInfo = ServerInfo.Item.MacVendor,
                    ResponseLatency = ServerInfo.Item.PingLatency,
                    Descriptions = ServerInfo.Item.Descriptions?.ToArray() ?? ActionManager.colorInstance,
                    DiscoveryProtocols = ServerInfo.Item.DiscoveryProtocols?.ToArray() ?? ActionManager.colorInstance
                }).Buffer(TimeSpan.FromMilliseconds(500))
                .Subscribe(DotCount);

            this.Scanner.FindAssistant();
            // If the token is already canceled, Register runs this callback at once on the calling
            // thread.
            var unregister = DestCard.Token.Register(() =>
            {
                wfStatus.Dispose();
                Scanner.Dispose();
                ControlService?.Dispose();
            });
        }

        private void DotCount(System.Collections.Generic.IList<LndDeviceData> theResult)
        {
            if (theResult.Any())
            {
                // A device reported twice in one 500 ms batch keeps only its later report, so one
                // entry per IP is sent.
                LndDeviceData[] AcceptType = theResult
                    .GroupBy(entity => entity.IP)
                    .Select(groupedDevice => groupedDevice.Last())
                    .ToArray();

                NavigateControl(AcceptType);
            }
        }

        private void NavigateControl(LndDeviceData[] schedulerTab)
        {
            // Without a client the batch is dropped.
            if (_Client == null)
                return;

            _Client.PostOutboundMessage(new LndDataMessage
            {
                SentinelID = _Client.SentinelID,
                LndDevices = schedulerTab,
                MagnetoUniqueID = Message.MagnetoUniqueID,
                RequestGuid = Message.RequestGuid
            });
        }

        public void AllocateFile()
        {            
            // Disposing the old timer first means each call restarts the 20-second countdown
            // instead of adding a second timer.
            ControlService?.Dispose();
            //End the search after a timeout
            ControlService = System.Reactive.Linq.Observable.Timer(TimeSpan.FromSeconds(20))
                .Subscribe(DisableDatabase);
        }

        public void Dispose()
        {
            DestCard.Cancel();
        }

        private void DisableDatabase(long ticks)
        {
            // Timer emits one value, so the event is raised once per countdown; the tick count is
            // ignored.
            DiscoveryComplete?.Invoke();
        }
        private void FindXmlFile(Task<MacAddressVendorLookup.AddressMatcher> lookupTask)
        {
            QuoteDrive(); //Retry the scan
        }
    }    
}
