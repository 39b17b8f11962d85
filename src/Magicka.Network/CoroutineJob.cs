/*
 * Wraps a coroutine started on a Coroutines manager as a network job. The job reports done once
 * the manager no longer runs the coroutine, and Cancel stops it.
 */
using Coroutines;
using System.Collections;

namespace Magicka.Network
{
	public class CoroutineJob : INetworkJob
	{
		private Manager manager;

		private ICoroutineID coroutine;

		public bool IsDone
		{
			get
			{
				// Cancel nulls both fields, so a cancelled job reads as done.
				if (coroutine != null && manager != null)
				{
					return !manager.IsRunning(coroutine);
				}
				return true;
			}
		}

		public CoroutineJob(Manager manager, IEnumerator routine, Finalizer finalizer = null)
		{
			this.manager = manager;
			if (finalizer == null)
			{
				coroutine = manager.StartCoroutine(routine);
			}
			else
			{
				coroutine = manager.StartCoroutine(routine, finalizer);
			}
		}

		public void Cancel()
		{
			if (coroutine != null)
			{
				manager.StopCoroutine(coroutine);
				coroutine = null;
			}
			manager = null;
		}
	}
}
