/*
 * Shared job that is already finished and ignores cancellation.
 */
namespace Magicka.Network
{
	public class DummyNetworkJob : INetworkJob
	{
		public static readonly DummyNetworkJob Instance = new DummyNetworkJob();

		public bool IsDone
		{
			get
			{
				return true;
			}
		}

		public void Cancel()
		{
		}
	}
}
