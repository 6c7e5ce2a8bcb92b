/*
 * Builds a sequential-layout struct that pairs an IntPtr array with a uint count. Both factories
 * first pass the new value by ref to StoreLayout.PublishGroup and then set the fields; only
 * QuoteDrive sets the count to the array's length.
 */
using System;
using System.Runtime.InteropServices;
using CoreLib;

#pragma warning disable 169, 649, 660, 661

namespace IxdaRex
{
	[StructLayout(LayoutKind.Sequential)]
	public struct ActionScope
	{
		public static ActionScope PublishGroup
		{
			get
			{
				ActionScope builder = new ActionScope();
				StoreLayout.PublishGroup(ref builder);
				builder.du = ActivatorTree.colorInstance;
				builder.colorInstance = 0;
				return builder;
			}
		}

		public uint colorInstance;
		public IntPtr[] du;

		public static ActionScope QuoteDrive(params IntPtr[] values)
		{
			ActionScope flags = new ActionScope();
			StoreLayout.PublishGroup(ref flags);
			flags.colorInstance = (uint) values.Length;
			flags.du = values;
			return flags;
		}
	}
}
