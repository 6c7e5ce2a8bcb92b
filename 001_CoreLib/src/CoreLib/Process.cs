using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CoreLib
{
	public class Process
	{
		/// <summary>
		/// Rows in insertion order; indexByAddress maps each address to its row's position here, so
		/// both change together under syncRoot.
		/// </summary>
		private List<DeviceInfo> items = new List<DeviceInfo>();

		private readonly Dictionary<IPAddress, int> indexByAddress = new Dictionary<IPAddress, int>();

		private readonly object syncRoot = new object();

		public event DiskInfo PublishGroup;

		public void QuoteDrive(IPAddress colorInstance, Func<DeviceInfo> nextAddress, Func<DeviceInfo, bool> rootNode, long nameAvailable = 0L)
		{
			DeviceInfo configList = AddinSite.colorInstance;
			int num = -1;
			ComponentSettings componentSettings = ComponentSettings.colorInstance;
			lock (syncRoot)
			{
				// A known address passes its existing row to rootNode and is reported with
				// ComponentSettings.colorInstance.
				if (indexByAddress.TryGetValue(colorInstance, out num))
				{
					configList = items[num];
					rootNode?.Invoke(configList);
					componentSettings = ComponentSettings.colorInstance;
				}
				else
				{
					// A new row takes the next index, for example 3 when three rows exist, and is
					// reported with ComponentSettings.nextAddress; a null result stores and
					// publishes nothing.
					num = items.Count;
					configList = nextAddress != null ? nextAddress() : AddinSite.colorInstance;
					if (configList != null)
					{
						componentSettings = ComponentSettings.nextAddress;
						items.Add(configList);
						indexByAddress.Add(colorInstance, num);
					}
				}
			}
			if (configList != null)
			{
				// Raised after the lock is released, so handlers run without holding syncRoot.
				PublishGroup?.Invoke(new ControlConverter
				{
					Type = componentSettings,
					Item = configList,
					Index = num,
					SentinelID = nameAvailable
				});
			}
		}

		public void NavigateControl()
		{
			lock (syncRoot)
			{
				indexByAddress.Clear();
				items.Clear();
			}
		}

		public IEnumerable<string> AllocateFile()
		{
			List<DeviceInfo> list = items;
			lock (syncRoot)
				return list.Select(item => string.Join(ViewTree.PublishGroup(214), item.GetRowValues())).ToList();
		}
	}
}
