/*
 * Holds device options: whether to keep the screen on, and a target history list.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.Model
{
	public interface IDeviceSettings
	{
		Boolean KeepScreenOn { get; set; }
		List<string> TargetHistory { get; set; }
	}
}
