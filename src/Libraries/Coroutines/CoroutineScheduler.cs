using UnityEngine;

namespace Coroutines
{
    /// <summary>
    /// Ticks a Manager once a frame, for coroutines that live outside of MonoBehaviours.
    /// </summary>
    public class CoroutineScheduler : MonoBehaviour
    {
        private Manager coroutineManager = new Manager();

        public Manager CoroutineManager
        {
            get { return coroutineManager; }
        }

        private void Update()
        {
            coroutineManager.Tick();
        }
    }
}
