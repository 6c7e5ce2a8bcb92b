/*
 * Builds time-bucketed latency points for one host from a target's samples, and compares two
 * routes hop by hop. PublishGroup widens the requested window so its edges cover whole periods. It
 * then walks the samples from newest to oldest, grouping consecutive samples by period unit.
 * Optionally it computes each bucket's jitter from latency deltas between neighbouring samples.
 * QuoteDrive returns a bitmask of the hops whose host differs between two routes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Seldevel.Model;

namespace CoreLib
{
	public static class WindowStream
	{
		public static IDataPointBuckets PublishGroup(BitmapProvider dataSource, TreeNodeInvoker target, int hostId, DateTime startTime, DateTime endTime, long period, bool calculateJitter)
		{
			// Every index into SampleSets below is found and used while this one monitor on target
			// is held.
			lock ( target )
			{
				// The count argument is 16 when jitter is wanted, matching the 16-sample look-back
				// used below, and 2 otherwise.
				dataSource.EnsureSampleRangeLoaded(startTime, endTime, calculateJitter ? 16 : 2, -1);
				if ( target.SampleSets.Count == 0 )
					return new EditorLoader();

				TimeSpan span = RegistryQueue.PublishGroup(endTime, startTime);
				// Capacity assumes one bucket per period: 36,000,000,000 ticks with a period of
				// 600,000,000 gives 60. A zero period throws DivideByZeroException.
				List<IDataPointBucket> dataPointBuckets = new List<IDataPointBucket>((int)(span.Ticks / period));

				int startIndex = target.SampleSets.ListDevice(startTime);
				// A negative result is the complement of the insertion point, and stepping back
				// one keeps the sample just before startTime. Example: -4 gives 3, then 2.
				if ( startIndex < 0 )
				{
					startIndex = ~startIndex;

					if ( startIndex > 0 )
						startIndex--;
				}

				int endIndex = target.SampleSets.ListDevice(endTime);
				if ( endIndex < 0 )
				{
					endIndex = ~endIndex;

					if ( endIndex > 0 )
						endIndex--;
				}

				// Takes in further samples that are still earlier than endTime.
				while ( endIndex + 1 < target.SampleSets.Count && target.SampleSets.CloseServer[endIndex + 1].Ticks < endTime.Ticks )
					endIndex++;

				// Walks back from the sample before startIndex, taking in earlier samples whose
				// period-truncated time equals the first one seen. The walk stops at the first
				// differing sample.
				long startBoundaryTicks = -1;
				for ( int index = startIndex - 1 ; index >= 0 ; index-- )
				{
					DateTime truncated = SelectionContextSymbolDictionary.QuoteDrive(target.SampleSets.CloseServer[index], period);
					long ticks = truncated.Ticks;
					if ( startBoundaryTicks == -1 )
						startBoundaryTicks = ticks;

					if ( startBoundaryTicks != ticks )
						break;

					startIndex = index;
				}

				// Same widening at the end, taking in later samples that share the truncated time
				// of the sample after endIndex.
				long endBoundaryTicks = -1;
				for ( int index = ( endIndex + 1 ) ; index < target.SampleSets.Count ; index++ )
				{
					DateTime truncated = SelectionContextSymbolDictionary.QuoteDrive(target.SampleSets.CloseServer[index], period);
					long ticks = truncated.Ticks;
					if ( endBoundaryTicks == -1 )
						endBoundaryTicks = ticks;

					if ( endBoundaryTicks != ticks )
						break;

					endIndex = index;
				}

				// Caches the hostId hop number per route id. Only complete routes are cached, so
				// samples on incomplete routes are looked up again every time.
				Dictionary<long, ushort> hopsByRoute = new Dictionary<long, ushort>();
				// The int.MinValue sentinel makes the first sample open a new bucket.
				MethodSettings dataPointBucket = new MethodSettings { UnitNumber = int.MinValue };
				float[] latencyValuesForCurrentBucket = TextFileInvoker.colorInstance;
				int latencySampleOffset = -1;

				if ( calculateJitter )
				{
					// Deltas start up to 16 samples before the window, clamped at 0. Slot i holds
					// the delta for sample latencySampleOffset + i.
					latencySampleOffset = Math.Max(0, startIndex - 16);
					latencyValuesForCurrentBucket = AddinInvoker.PublishGroup(endIndex - latencySampleOffset + 1);
					float previousLatency = -1;

					for ( int index = latencySampleOffset ; index <= endIndex ; index++ )
					{
						ProcessEditor sample = target.SampleSets.IncreasePane[index];
						if ( !hopsByRoute.TryGetValue(sample.PublishGroup.RouteID, out ushort hopNum) )
						{
							if ( !sample.PublishGroup.NavigateControl(hostId, out hopNum) )
								hopNum = 0;

							if ( sample.PublishGroup.IsComplete )
								hopsByRoute.Add(sample.PublishGroup.RouteID, hopNum);
						}

						// A missing hop or latency becomes DriveSet.nextAddress. A delta is stored
						// only when both this latency and the previous one are non-negative;
						// otherwise it is NaN, which the averaging skips.
						if ( hopNum == 0 || !sample.HostLatencies.TryGetValue(hopNum, out float latency) )
							latency = DriveSet.nextAddress;

						float delta = float.NaN;
						if ( latency >= 0 && previousLatency >= 0 )
							delta = Math.Abs(latency - previousLatency);

						previousLatency = latency;
						latencyValuesForCurrentBucket[index - latencySampleOffset] = delta;
					}
				}

				// Runs from newest to oldest, so buckets are appended newest first.
				// SampleSetIndexEnd is set when a bucket is created, and SampleSetIndexStart is
				// overwritten down to the bucket's lowest index.
				for ( int index = endIndex ; index >= startIndex ; index-- )
				{
					ProcessEditor sample = target.SampleSets.IncreasePane[index];
					if ( !hopsByRoute.TryGetValue(sample.PublishGroup.RouteID, out ushort hopNum) )
					{
						if ( !sample.PublishGroup.NavigateControl(hostId, out hopNum) )
							hopNum = 0;

						if ( sample.PublishGroup.IsComplete )
							hopsByRoute.Add(sample.PublishGroup.RouteID, hopNum);
					}

					span = RegistryQueue.PublishGroup(endTime, SelectionContextSymbolDictionary.QuoteDrive(sample.TraceDatime, period));
					// Counts whole periods in the span RegistryQueue.PublishGroup gives for
					// endTime and the sample's truncated time. Only consecutive samples with equal
					// units share a bucket.
					int unitNumber = (int)(span.Ticks / period);
					if ( hopNum == 0 || !sample.HostLatencies.TryGetValue(hopNum, out float latency) )
					{
						// Incomplete samples without a usable latency are dropped, while complete
						// ones are kept with DriveSet.nextAddress.
						if ( !sample.IsComplete )
							continue;

						latency = DriveSet.nextAddress;
					}

					MethodSettings bucket;
					if ( unitNumber != dataPointBucket.UnitNumber )
					{
						MethodSettings newBucket = new MethodSettings
						{
							FirstLatency = latency,
							IsStartTrace = sample.IsStartTrace,
							SampleSetIndexEnd = index,
							UnitNumber = unitNumber
						};

						dataPointBucket = newBucket;
						bucket = newBucket;
						dataPointBuckets.Add(bucket);
					}
					else
						bucket = dataPointBucket;

					bucket.Period = period;
					bucket.AllocateFile(latency);
					bucket.IsStartTrace |= sample.IsStartTrace;
					bucket.SampleSetIndexStart = index;
				}

				if ( calculateJitter )
				{
					for ( int index = 0 ; index < dataPointBuckets.Count ; index++ )
					{
						MethodSettings settings = MenuTree.PublishGroup(dataPointBuckets[index]);
						// Counts back from SampleSetIndexEnd over at least 16 slots; for example,
						// indexes 40 to 45 give max(16, 5) = 16. Out-of-range and NaN slots are
						// skipped, and a bucket with none left gets jitter 0.
						int windowSize = Math.Max(16, settings.SampleSetIndexEnd - settings.SampleSetIndexStart);
						float latencySum = 0, latencyCount = 0;

						for ( int lvOffset = 0 ; lvOffset < windowSize ; lvOffset++ )
						{
							int valueIndex = settings.SampleSetIndexEnd - lvOffset - latencySampleOffset;
							if ( valueIndex < 0 || valueIndex >= (int)XmlFileLayout.PublishGroup(latencyValuesForCurrentBucket) )
								continue;

							float value = latencyValuesForCurrentBucket[valueIndex];

							if ( float.IsNaN(value) )
								continue;

							latencySum += value;
							latencyCount++;
						}

						settings.Jitter = latencyCount == 0 ? 0 : latencySum / latencyCount;
					}
				}

				return new EditorLoader(dataPointBuckets);
			}
		}

		/// <summary>
		/// Bit i is set when hop i+1 differs between the two routes. A null route sets every bit up
		/// to the longer route's length, and equal route ids give 0. Otherwise, hops past the
		/// shorter route count as changed and the rest compare HostID, with Hosts indexed from hop
		/// 1.
		/// </summary>
		internal static long QuoteDrive(ActivityConverter firstRoute, ActivityConverter secondRoute)
		{
			int routePathSize = Math.Max(firstRoute?.Hosts.Count() ?? 0, secondRoute?.Hosts.Count() ?? 0);
			BitArray changedHops = new BitArray(routePathSize);

			if ( firstRoute == null || secondRoute == null )
			{
				for ( int index = 0 ; index < routePathSize ; index++ )
					changedHops[index] = true;
			}
			else if ( firstRoute.RouteID != secondRoute.RouteID )
			{
				// Example: hosts 10, 20, 30 against 10, 25 set hop 2 (20 versus 25) and hop 3
				// (missing), so bits 1 and 2 give 6 on a little-endian machine.
				for ( ushort hopNum = 1 ; hopNum < routePathSize + 1 ; hopNum++ )
				{
					if ( hopNum > firstRoute.Hosts.Count() || hopNum > secondRoute.Hosts.Count() )
						changedHops[hopNum - 1] = true;
					else
					{
						int? hostID = firstRoute.Hosts[hopNum]?.HostID;
						int? nextHostID = secondRoute.Hosts[hopNum]?.HostID;
						changedHops[hopNum - 1] = (hostID != nextHostID);
					}
				}
			}

			// Eight bytes hold 64 hops, and CopyTo throws ArgumentException for a longer route.
			// BitConverter reads the bytes in the machine's byte order.
			byte[] bitsFieldBytes = new byte[8];
			changedHops.CopyTo(bitsFieldBytes, 0);

			return BitConverter.ToInt64(bitsFieldBytes, 0);
		}
	}
}
