/*
 * Caches ReferenceInfo objects by DateTime ticks, locking on the dictionary; setting ForTimeSpan
 * to a different span empties the cache.
 */
using Utils;
using System;
using System.Collections.Generic;
namespace CoreLib
{
	public class MenuScope
	{
		private Dictionary<long, ReferenceInfo> dcMenuItem;
		private TimeSpan tsHopText = TimeSpan.Zero;
		public TimeSpan ForTimeSpan
		{
			set
			{
				if (tsHopText != value)
				{
					lock (dcMenuItem)
					{
						tsHopText = value;
						dcMenuItem.Clear();
					}
				}
			}
		}
		public MenuScope()
		{
			dcMenuItem = new Dictionary<long, ReferenceInfo>(100);
		}
		/// <summary>
		/// Reuses a cached entry only if its HasDate matches; otherwise _func builds a replacement,
		/// which overwrites the entry. _func runs while the lock is held.
		/// </summary>
		public ReferenceInfo PublishGroup(DateTime date, bool _hasDate, Func<ReferenceInfo> _func)
		{
			lock (dcMenuItem)
			{
				if (dcMenuItem.TryGetValue(date.Ticks, out var value))
				{
					if (value.HasDate == _hasDate)
					{
						return value;
					}
					ReferenceInfo referenceInfo = _func();
					dcMenuItem[date.Ticks] = referenceInfo;
					return referenceInfo;
				}
				ReferenceInfo referenceInfo2 = _func();
				dcMenuItem.Add(date.Ticks, referenceInfo2);
				return referenceInfo2;
			}
		}
	}
}
