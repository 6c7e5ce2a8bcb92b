/*
 * Describes per-host statistics over a time range: each IRouteHostStat keeps a host ID, a status
 * mode, the range bounds and raw StatValues bytes, which are read and written through stat
 * definitions, and IRouteHostStats pairs route host IDs with their stats.
 */
using System;
using CoreLib;
using Seldevel.Persistence;

namespace Seldevel.Model
{
	[Remoting.Contract(1)]
	public interface IRouteHostStat : IDisposable
	{
		[Remoting.Member(1)]
		int HostID { get; set; }

		[Remoting.Member(2)]
		DriveInvoker HostStatusMode { get; set; }
		[Remoting.Member(3)]
		DateTime RangeStart { get; set; }
		[Remoting.Member(4)]
		DateTime RangeEnd { get; set; }

		[Remoting.Member(5)]
		byte[] StatValues { get; set; }

		object this[IHostStatDef ColumnType] { get; set; }

		/// <summary>
		/// Each getter has a typed HostStatDef&lt;T&gt; overload and an IHostStatDef overload;
		/// defaultValue is optional and defaults to default(T).
		/// </summary>
		T GetValue<T>(HostStatDef<T> columnType, T defaultValue = default(T));
		T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T));
		void SetValue<T>(HostStatDef<T> columnType, T value);
		void SetValue(IHostStatDef columnType, object value);

		HostStatDefCollection StatDefs { get; set; }

		void ClearStats();
	}

	[Remoting.Contract(1)]
	public interface IRouteHostStats : IDisposable
	{
		[Remoting.Member(1)]
		int[] RouteHosts { get; set; }

		[Remoting.Member(2)]
		IRouteHostStat[] Stats { get; set; }

	    void SetStatDefs(HostStatDefCollection statDefs);
	}
}
