namespace Seldevel.Controller
{
	/// <summary>
	/// What a client gets for a collector ID the server does not know: a collector proxy bound to
	/// no collector and no transport, so it names nothing and a remote call on it fails.
	/// </summary>
	public class EmptyCollector : CollectorProxy
	{
		public static readonly EmptyCollector Instance = new EmptyCollector();

		private EmptyCollector()
		{
		}
	}
}
