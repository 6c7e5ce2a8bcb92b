/*
 * Alert condition that checks whether the route of the sample set at each new timestamp passes
 * through UserEnteredIP or, when AlertIPMask is set, any address inside that mask. A match on any
 * host sets CurrentConditionState to DatabaseTree.rootNode, otherwise DatabaseTree.nextAddress.
 * Missing sets and routes that aren't closed leave the state as it was.
 */
using System;
using System.Linq;
using System.Net;
using CoreLib;
using Utils;
using Seldevel.Settings;
using Seldevel.Common;

namespace Seldevel.Alerts.Conditions
{
    public class RouteHasIPCondition: AlertCondition
    {
        public RouteHasIPCondition()
        {
        }

        public override string TypeID => "RouteHasIPCondition";

        public override string TypeName => "Route Has IP";

        [Setting("203.0.113.10",ProductOS.NotSpecified,true)]
        public string UserEnteredIP { get; set; }

        [Setting]
        public string AlertIPMask { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(float sample, DateTime timeStamp)
        {
            // The IP and mask are parsed on every sample, outside the lock. IPAddress.Parse throws
            // on an empty or malformed setting.
            var IPForAlert = IPAddress.Parse(this.UserEnteredIP);
            EmulatorConverterSymbolDictionary mask = null;
            if (!String.IsNullOrEmpty(this.AlertIPMask))
                mask = EmulatorConverterSymbolDictionary.FromString(this.AlertIPMask);

            lock (RootContext.Lookup(Collector).Entities)
            {
                ProcessEditor set;
                if (!RootContext.Lookup(Collector).Entities.SampleSets.TryGetValue(timeStamp, out set))
                {
                    return;
                }

                bool closed;
                var measuredRoute = RootContext.Lookup(Collector).Entities.Routes.GetRouteByID(set.PublishGroup.RouteID, out closed);

                if (!closed)
                    return;

                if (mask != null)
                {
                    // With a mask, a host matches by either test, so the exact IP still counts
                    // even when the mask doesn't cover it.
                    this.CurrentConditionState = set.PublishGroup.Hosts.Any(s => mask.IsIPInMask(s.Value.IPAddress) || s.Value.IPAddress.Equals(IPForAlert))
                                                     ? DatabaseTree.rootNode : DatabaseTree.nextAddress;
                }
                else
                {
                    this.CurrentConditionState = set.PublishGroup.Hosts.Any(s => s.Value.IPAddress.Equals(IPForAlert))
                                                     ? DatabaseTree.rootNode : DatabaseTree.nextAddress;
                }
            }
        }
    }
}
