/*
 * Job that stays pending until its owner calls SignalDone, holding a cancel callback until then.
 */
namespace Magicka.Network
{
	public class SimpleNetworkJob : INetworkJob
	{
		public delegate void OnCancelFunc();

		private OnCancelFunc onCancel;

		public bool IsDone
		{
			get
			{
				return onCancel == null;
			}
		}

		public SimpleNetworkJob(OnCancelFunc onCancel)
		{
			this.onCancel = onCancel;
		}

		public void SignalDone()
		{
			onCancel = null;
		}

		public void Cancel()
		{
			// The field is cleared before the call, so the callback runs at most once, even if it
			// calls Cancel again.
			OnCancelFunc onCancelFunc = onCancel;
			onCancel = null;
			if (onCancelFunc != null)
			{
				onCancelFunc();
			}
		}
	}
}
