/*
 * Declares a message-less exception type with only a parameterless constructor.
 */
using System;

namespace IxdaRex
{
	public class DiskResolver : Exception
	{
		public DiskResolver() : base()
		{
		}
	}
}
