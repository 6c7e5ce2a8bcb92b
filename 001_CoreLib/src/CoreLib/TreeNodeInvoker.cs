/*
 * Owns one target's sample store, route store and comment store, and reports the time range the
 * samples cover. The first-sample time is checked together with a value filled in by
 * CommandService before it is returned. NavigateControl empties the samples and then calls
 * DisableDatabase on the routes.
 */
using System;
using System.Linq;
using Seldevel.Model;

namespace CoreLib
{
	public class TreeNodeInvoker
	{
		private NetworkService routes;
		private DeploymentToken sampleSets = new DeploymentToken();

		private BookmarkDesigner comments = new BookmarkDesigner();

		public DateTime PublishGroup
		{
			get
			{
				var firstSampleTime = SampleSets.CloseServer.FirstOrDefault();
				DateTime emptyTime = default;
				CommandService.PublishGroup(ref emptyTime);

				// When MethodEditor.PublishGroup accepts the pair, DateTime.MaxValue is returned
				// instead of the first sample time. That first time is default(DateTime) on an
				// empty list, as is QuoteDrive's last time.
				if ( MethodEditor.PublishGroup(firstSampleTime, emptyTime) )
					firstSampleTime = DateTime.MaxValue;

				return firstSampleTime;
			}
		}
		public DateTime QuoteDrive => SampleSets.CloseServer.LastOrDefault();

		public NetworkService Routes
		{
			get => routes;
			private set => routes = value;
		}
		public DeploymentToken SampleSets
		{
			get => sampleSets;
			private set => sampleSets = value;
		}
		public BookmarkDesigner Comments
		{
			get => comments;
			private set => comments = value;
		}

		public TreeNodeInvoker()
		{
			Routes = new NetworkService();
		}

		public void NavigateControl()
		{
			SampleSets.Clear();
			Routes.DisableDatabase();
		}
	}
}
