/*
 * Defines one host statistic: ID, name and TypeCode are Member-tagged, while the default value and
 * relative position are not.
 */
using System;
using Remoting;

namespace Seldevel.Model
{
	[Contract(1)]
	public interface IHostStatDef
	{
		[Member(1)]
		int StatDefID { get; set; }

		[Member(2)]
		String Name { get; set; }

		[Member(3)]
		TypeCode TypeCode { get; set; }

		Object DefaultValue { get; set; }

		int RelativePosition { get; set; }
	}
}
