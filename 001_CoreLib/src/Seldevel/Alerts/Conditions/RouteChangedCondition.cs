/*
 * Alert condition that watches for a route change on the sample set at each new timestamp. The
 * first closed route is only stored in PreviousRoute as the baseline, and later routes are
 * compared with it. A host not on the previous route sets DatabaseTree.rootNode unless RouteMask
 * covers its IP; every other case gives DatabaseTree.nextAddress.
 */
using System;
using System.Linq;
using CoreLib;
using Utils;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    public class RouteChangedCondition: AlertCondition
    {
        public RouteChangedCondition()
        {
        }

        public override string TypeID => "RouteChangedCondition";

        public override string TypeName => "Route Changed";

        [Setting]
        public string RouteMask { get; set; }

        [MetaUI.MetaSettingIgnore]
        public ActivityConverter PreviousRoute { get; set; }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(float sample, DateTime timeStamp)
        {
            EmulatorConverterSymbolDictionary routeMask = null;
            if (!String.IsNullOrEmpty(this.RouteMask))
                routeMask = EmulatorConverterSymbolDictionary.FromString(this.RouteMask);

            lock (RootContext.Lookup(Collector).Entities)
            {
                ProcessEditor set;
                // A timestamp with no sample set, or whose route isn't closed yet, returns without
                // touching the state or the stored route.
                if (!RootContext.Lookup(Collector).Entities.SampleSets.TryGetValue(timeStamp, out set))
                {
                    return;
                }

                bool closed;
                var setRoute = RootContext.Lookup(Collector).Entities.Routes.GetRouteByID(set.PublishGroup.RouteID, out closed);

                if (!closed)
                    return;   //probably still processing incoming sample set information

                if (this.PreviousRoute != null)
                {
                    if (this.PreviousRoute != set.PublishGroup)
                    {
                        foreach (var kvp in set.PublishGroup.Hosts)
                        {
                            // Each host entry of the new route is looked for among the previous
                            // route's Hosts entries.
                            if (!this.PreviousRoute.Hosts.Contains(kvp))
                            {
                                if (routeMask != null)
                                {
                                    // With a mask, new hosts inside it are ignored and the loop
                                    // goes on. The first new host outside it sets rootNode,
                                    // records the current route as PreviousRoute and ends the
                                    // call.
                                    this.CurrentConditionState = routeMask.IsIPInMask(kvp.Value.IPAddress) ? DatabaseTree.nextAddress : DatabaseTree.rootNode;
                                    if (this.CurrentConditionState == DatabaseTree.rootNode)
                                    {
                                        this.PreviousRoute = set.PublishGroup;
                                        return;
                                    }
                                }
                                else
                                {
                                    this.PreviousRoute = set.PublishGroup;
                                    this.CurrentConditionState = DatabaseTree.rootNode;
                                    return;
                                }
                            }
                        }
                        // Reached when the route differs but every new host fell inside the mask.
                        // PreviousRoute is left unchanged here, so later samples are still
                        // compared with the older route.
                        this.CurrentConditionState = DatabaseTree.nextAddress;
                        return;
                    }
                }

                this.CurrentConditionState = DatabaseTree.nextAddress;
                this.PreviousRoute = set.PublishGroup;
            }
        }
    }
}
