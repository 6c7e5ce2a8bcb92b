/*
 * Extension overloads, all named PublishGroup, copy fields from host, exception bundle, route,
 * sample set and comment objects into new message data records, and the receiver's type picks the
 * overload.
 */
using System;
using System.Linq;

using MagHubShared.Messaging.Messages.SentinelMessages;
using System.Net;
using System.Net.NetworkInformation;

using Utils;

namespace CoreLib
{
	public static class ServerLoader
	{
		public static HostMessageData PublishGroup(this ViewScope host)
		{
			return new HostMessageData
			{
				ObjectID = host.UpdateNumber,
				HostID = host.HostID,
				IPAddress = host.IPAddress.ToString(),
				Hostname = host.HostName,
				Alias = host.AliasName,
			};
		}
		public static ExceptionBundleMessageData PublishGroup(this Seldevel.ExceptionManagement.ExceptionBundle bundle)
		{
			// The whole bundle is carried as one unindented JSON string.
			return new ExceptionBundleMessageData
			{
				ObjectID = bundle.CloudID,
				ExceptionBundleJson = bundle.ToJson(Newtonsoft.Json.Formatting.None)
			};
		}
		public static RouteMessageData PublishGroup(this ActivityConverter route)
		{
			return new RouteMessageData
			{
				ObjectID = route.RouteID,
				HostIDs = route.Hosts.GetHostIDs()
			};
		}
		public static SampleSetMessageData PublishGroup(this ProcessEditor sampleSet)
		{
			// BlockCopy below copies the raw bytes of these values into the buffer, sized at
			// sizeof(float), four bytes, per entry, so three latencies need 12 bytes.
			var lat = sampleSet.HostLatencies.Values.ToArray();
			var latbytes = ToolbarQueue.PublishGroup(lat.Length * sizeof(float));
			Buffer.BlockCopy(lat, 0, latbytes, 0, (int)ClientStack.PublishGroup(latbytes));

			// TraceInterval is rounded up to whole milliseconds before the uint cast, so 1.2 ms
			// becomes 2.
			return new SampleSetMessageData
			{
				ObjectID = (long)sampleSet.DbID,
				SampleSetDateTime = SelectionContextSymbolDictionary.FindXmlFile(sampleSet.TraceDatime),
				IsStartTrace = sampleSet.IsStartTrace,
				Latencies = latbytes,
				RouteID = sampleSet.PublishGroup.RouteID,
				TraceInterval = (uint)Math.Ceiling(sampleSet.TraceInterval.TotalMilliseconds)
			};
		}
		public static CommentMessageData PublishGroup(this OutlineDictionary comment)
		{
			return new CommentMessageData
			{
				CommentID = comment.CommentID,
				CommentValue = comment.Contents,
				DateTime = SelectionContextSymbolDictionary.FindXmlFile(comment.Date),
				ObjectID = comment.UpdateNumber
			};
		}
	}
}
