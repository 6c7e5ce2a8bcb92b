/*
 * Factory delegate returning a BitmapProvider from target details, config and session IDs, trace
 * interval, collector mode and an autoStart flag.
 */
using System;
using Seldevel.Model;

namespace CoreLib
{
    public delegate BitmapProvider ProcessResolver(string targetDescription, System.Net.IPAddress targetIP, string targetHostname, 
        string configID, TimeSpan traceInterval, string newSessionID, long hubSessionID, Seldevel.Controller.CollectorMode mode, string magnetoID, 
        string sentinelID, long hubSentinelID, bool autoStart);
}
