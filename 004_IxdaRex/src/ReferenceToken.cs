/*
 * Represents the last row of a hop list. The constructor marks the row as final, sets its graph
 * image and hides its hop circle. Two boolean properties raise change notifications, using cached
 * event arguments, only when their value actually changes. PublishGroup refreshes the row from the
 * given graph and then fires notifications.
 */
using CoreLib;
using LocalizationResources;
using System.ComponentModel;
using Seldevel.Settings;
using IxdaRex.WPF;

namespace IxdaRex
{
	public class ReferenceToken : HopRow
	{

		#region Constructor
		public ReferenceToken(DirectoryStack graphVM, DisplaySettings displaySettingssg, ImageStream tgId)
			: base(graphVM, displaySettingssg, tgId)

		{
			IsFinalRow = true;

			HopGraph = Resx.Image.ForegroundGraph;

			HopCircleVisibility = System.Windows.Visibility.Hidden;
		}

		#endregion

		#region Props 
		private bool _finalDestinationReached = false;
		/// <summary>
		/// Created once and shared by every instance; falls back to an empty string when the
		/// resource lookup yields null.
		/// </summary>
		private static readonly PropertyChangedEventArgs finalDestinationReachedChangedArgs = new PropertyChangedEventArgs(Resx.Object[17216] ?? "");

		/// <summary>
		/// Identifies if final destination has been reached.
		/// </summary>
		public bool FinalDestinationReached
		{
			get { return _finalDestinationReached; }
			set
			{
				// Comparing first keeps repeated assignments of the same value from raising
				// redundant notifications.
				if (_finalDestinationReached != value)
				{
					_finalDestinationReached = value;
					OnPropertyChanged(finalDestinationReachedChangedArgs);
				}
			}
		}

		private bool _hasHopRows;
		private static readonly PropertyChangedEventArgs hasHopsChangedArgs = new PropertyChangedEventArgs(Resx.Object[17305] ?? "");

		/// <summary>
		/// Identifies if the HopRows property has sub-rows visible in the Data grid.
		/// </summary>
		public bool HasHopRows
		{
			get { return _hasHopRows; }
			set
			{
				if (_hasHopRows != value)
				{
					_hasHopRows = value;
					OnPropertyChanged(hasHopsChangedArgs);
				}
			}
		}

		#endregion

		#region Event resonders 

		public void PublishGroup(DirectoryStack graphVM)
		{
			// Update runs before the notifications so listeners read the refreshed values.
			Update(graphVM);

			FireChangeNotifications();
		}

		#endregion

	}
}
