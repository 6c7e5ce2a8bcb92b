/*
 * Defines two list columns that read their value from a row's stats, using the first name in
 * StatsNeeded. TextColumn is left-aligned and sorts by ordinal comparison of its display text.
 * NumericColumn is right-aligned and sorts by the stat read as a nullable int.
 */
using System;

using Remoting;

namespace CoreLib
{
	public class TextColumn : ColumnDef
	{
		public TextColumn()
		{
			this.Align = DiskDictionary.Left;
		}

		public override int Compare(DirectoryStack x, DirectoryStack y)
		{
			string itemA = this.DisplayText(x);
			string itemB = this.DisplayText(y);

			// Null text is treated as empty, so the ordinal compare puts missing values first.
			itemA = itemA ?? string.Empty;
			itemB = itemB ?? string.Empty;

			return string.CompareOrdinal(itemA, itemB);
		}

		public override string DisplayText(DirectoryStack listViewItem)
		{
			if (listViewItem != null)
			{
				if (this.StatsNeeded?.Length > 0 && listViewItem.Stats != null)
				{
					var s = listViewItem.Stats[listViewItem.Stats.StatDefs.FindByName(this.StatsNeeded[0])];
					return NodeSerializer.PublishGroup(s) ?? string.Empty;
				}
			}

			return "";
		}
	}

	public class NumericColumn : TextColumn
	{
		public NumericColumn()
		{
			this.Align = DiskDictionary.Right;
		}

		public override int Compare(DirectoryStack x, DirectoryStack y)
		{

			Seldevel.Model.IHostStatDef itemA = x.Stats != null ? x.Stats.StatDefs.FindByName(this.StatsNeeded[0]) : ConditionScope.colorInstance;
			var a = x?.Stats?.GetValue<int?>(itemA, null);

			Seldevel.Model.IHostStatDef itemB = y.Stats != null ? y.Stats.StatDefs.FindByName(this.StatsNeeded[0]) : ConditionScope.colorInstance;
			var b = y?.Stats?.GetValue<int?>(itemB, null);

			// Nullable.Compare orders a null value before any number.
			return Nullable.Compare(a, b);
		}
	}
}
