/*
 * Throttles an action on the calling thread's dispatcher. The first trigger runs it at once and
 * starts the timer. Triggers during the interval collapse into one trailing call when the timer
 * fires.
 */
using System;
using System.Windows.Threading;

namespace IxdaRex;

public static class ActivatorStream
{
	public static void PublishGroup(TimeSpan interval, Action action, Action<Action> subscribe, DispatcherPriority priority = DispatcherPriority.Input)
	{
		bool isThrottled = false;
		bool hasPendingCall = false;
		DispatcherTimer timer = null;
		timer = new DispatcherTimer(interval, priority, delegate
		{
			timer.Stop();
			isThrottled = false;
			if (hasPendingCall)
			{
				hasPendingCall = false;
				action();
			}
		}, Dispatcher.CurrentDispatcher)
		{
			IsEnabled = false
		};
		subscribe(delegate
		{
			// Each trigger is queued onto the timer's dispatcher, so both flags are read and
			// written only on that thread.
			timer.Dispatcher.InvokeAsync(delegate
			{
				if (isThrottled)
				{
					hasPendingCall = true;
					return;
				}
				isThrottled = true;
				action();
				timer.Start();
			}, priority);
		});
	}
}
