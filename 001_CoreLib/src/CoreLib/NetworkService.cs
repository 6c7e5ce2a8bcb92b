/*
 * Keeps an in-memory list of routes and a route-ID counter. UncheckPane gives a route a fresh ID
 * from the counter, while QuoteBookmark stores a route under its own ID and raises the counter to
 * match. CloseComponent reuses a stored route with the same hosts, or registers the new one. A
 * counter value of -1 stops UncheckPane from issuing IDs and stops QuoteBookmark from raising the
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics.Contracts;
using System.Collections.ObjectModel;

using Utils;

namespace CoreLib
{
    public class NetworkService
    {
        private long _routeID;
        private List<ActivityConverter> _routes = new List<ActivityConverter>(4);

        public NetworkService(int referenceRouteID)
        {
            _routeID = referenceRouteID;
        }

        public NetworkService(){}

        private long NextRouteID()
        {
            // Returns the incremented value: with the counter at 10, the route gets 11 and the
            // counter stays at 11.
            return Interlocked.Increment(ref _routeID);
        }

        public long QuoteDrive { get { return _routeID; } }

        /// <summary>
        /// A read-only view of the stored Routes.
        /// </summary>
        public ReadOnlyCollection<ActivityConverter> NavigateControl
        {
            // The wrapper reflects the live list, so later adds and removals show through it.
            get { return _routes.AsReadOnly(); }
        }

        public void AllocateFile(long newReferenceRouteID)
        {
            _routeID = newReferenceRouteID;
        }

        public void FindXmlFile(ActivityConverter route)
        {
            lock(_routes)
            {
                var b = _routes.Remove(route);
            }
        }

        public void DisableDatabase()
        {
            lock (_routes)
                _routes.Clear();
        }

        /// <summary>
        /// Associates <paramref name="route"/> with a new routeID
        /// and stores it for later retrieval.
        /// </summary>
        public void UncheckPane(ActivityConverter route)
        {
            Contract.Requires(route != null);

            // This check runs before the lock is taken.
            if(_routeID == -1)
                throw new Exception(ViewTree.PublishGroup(72114));

            lock(_routes)
            {
                // The ID is set before the route is added, so no stored route is ever seen without
                // its new ID.
                route.RouteID = NextRouteID();
                _routes.Add(route);
            }
        }

        /// <summary>
        /// Stores <paramref name="route"/> under its existing RouteID, unless a route
        /// with that RouteID is already stored.
        /// </summary>
        /// <returns><see langword="true"/> if the route was stored; otherwise <see langword="false"/>.</returns>
        public bool QuoteBookmark(ActivityConverter route)
        {
            Contract.Requires(route != null);

            lock (_routes)
            {
                // A match is found by RouteID alone; DbID is only compared afterwards.
                var existingRoute = _routes.FirstOrDefault(r => r.RouteID == route.RouteID);
                if (existingRoute != null)
                {
                    // Adding the same instance again is a no-op, but a different instance with the
                    // same RouteID and DbID throws.
                    if (existingRoute.DbID == route.DbID && existingRoute.RouteID == route.RouteID)
                    {
                        if (ReferenceEquals(route, existingRoute))
                            return false;

                        throw new ArgumentException(ViewTree.PublishGroup(72276));
                    }

                    // Same RouteID with a different DbID: nothing is stored.
                    return false;
                }

                if (this._routeID != -1)
                {
                    // Keeps later issued IDs above stored ones: with the counter at 5 and a route
                    // with ID 9, the counter becomes 9 and the next issued ID is 10.
                    if (route.RouteID > this._routeID)
                        this._routeID = route.RouteID;
                }

                _routes.Add(route);
                return true;
            }
        }

        public ActivityConverter UnregisterPlugin(long routeID)
        {
            lock(_routes)
            {
                for (var i = 0; i < _routes.Count; ++i)
                {
                    // Compares DbID, not RouteID, with the argument.
                    if (_routes[i].DbID == routeID)
                        return _routes[i];
                }

                // On no match this returns this shared instance, not null.
                return ConditionAttribute.colorInstance;
            }
        }

        /// <summary>
        /// The route with this route ID, and whether its trace is complete.
        /// </summary>
        public ActivityConverter GetRouteByID(long routeID, out bool closed)
        {
            var route = FindAssistant(routeID);
            // This is false when no route has the ID.
            closed = route?.IsComplete ?? false;
            return route;
        }

        public ActivityConverter FindAssistant(long routeID)
        {
            lock (_routes)
                return _routes.FirstOrDefault(r => r.RouteID == routeID);
        }

        public ActivityConverter CloseComponent(ActivityConverter newRoute, out bool newRouteFound)
        {
            lock (_routes)
            {
                newRouteFound = false;
                // The argument is marked complete even when a stored match is returned in its
                // place.
                newRoute.IsComplete = true;

                // The first stored route with the same hosts wins.
                var router = _routes.Where(r => r.Hosts.HasSameHosts(newRoute.Hosts));
                var match = router.FirstOrDefault();

                if (match != null)
                {
                    newRouteFound = true;
                    return match;
                }

                // The lock is reentrant, so this call can take it again; it throws when the
                // counter is -1.
                UncheckPane(newRoute);
                return newRoute;
            }
        }
    }
}
