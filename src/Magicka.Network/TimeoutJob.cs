/*
 * Runs a coroutine that counts a timeout down by frame time and then calls a done callback once.
 * Cancel stops the coroutine first and drops the callback; either way IsDone then reads true.
 */
using Coroutines;
using System.Collections;
using UnityEngine;

namespace Magicka.Network
{
	public class TimeoutJob : INetworkJob
	{
		public delegate void OnDoneFunc();

		private Coroutines.Manager manager;

		private ICoroutineID coroutine;

		private OnDoneFunc onDone;

		public bool IsDone
		{
			get
			{
				return coroutine == null;
			}
		}

		public TimeoutJob(Coroutines.Manager manager, float timeout, OnDoneFunc onDone)
		{
			this.manager = manager;
			this.onDone = onDone;
			coroutine = manager.StartCoroutine(TimeFunc(timeout));
		}

		private IEnumerator TimeFunc(float timeout)
		{
			// With a timeout of 0.5 and 0.2-second frames, the loop yields three times (0.3, 0.1,
			// -0.1) before the callback runs; a timeout of zero or less reaches it without
			// yielding.
			while (timeout > 0f)
			{
				timeout -= Time.deltaTime;
				yield return null;
			}
			// State is cleared before the callback runs, so IsDone already reads true inside it
			// and it cannot fire twice.
			OnDoneFunc onDoneFunc = onDone;
			onDone = null;
			coroutine = null;
			if (onDoneFunc != null)
			{
				onDoneFunc();
			}
		}

		public void Cancel()
		{
			ICoroutineID iCoroutineID = coroutine;
			coroutine = null;
			onDone = null;
			if (iCoroutineID != null)
			{
				manager.StopCoroutine(iCoroutineID);
			}
			manager = null;
		}
	}
}
