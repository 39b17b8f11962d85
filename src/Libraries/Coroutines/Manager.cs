using System.Collections;
using System.Collections.Generic;

namespace Coroutines
{
    /// <summary>Cleanup for a coroutine that is stopped before it has run to its end.</summary>
    public delegate void Finalizer();

    /// <summary>Handle of a started coroutine.</summary>
    public interface ICoroutineID
    {
    }

    /// <summary>
    /// Runs coroutines outside of any MonoBehaviour: each Tick steps every running coroutine once. A coroutine
    /// yields null to wait for the next tick, or another IEnumerator to run that one to its end first.
    /// A coroutine started during a tick first runs at the next one.
    /// </summary>
    public class Manager
    {
        private class Routine : ICoroutineID
        {
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Finalizer finalizer;
        }

        private List<Routine> routines = new List<Routine>();

        public ICoroutineID StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public ICoroutineID StartCoroutine(IEnumerator routine, Finalizer finalizer)
        {
            Routine r = new Routine();
            r.stack.Push(routine);
            r.finalizer = finalizer;
            routines.Add(r);
            return r;
        }

        /// <summary>Stops the coroutine (if it still runs) and calls its finalizer. A null id does nothing.</summary>
        public void StopCoroutine(ICoroutineID id)
        {
            Routine r = id as Routine;
            if (r == null || !routines.Remove(r))
            {
                return;
            }
            while (r.stack.Count > 0)
            {
                Dispose(r.stack.Pop());
            }
            if (r.finalizer != null)
            {
                r.finalizer();
            }
        }

        public bool IsRunning(ICoroutineID id)
        {
            Routine r = id as Routine;
            return r != null && routines.Contains(r);
        }

        public void Tick()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (routines.Contains(r) && !Step(r))
                {
                    routines.Remove(r);
                }
            }
        }

        /// <summary>Runs the routine to its next yield; false when it has ended.</summary>
        private static bool Step(Routine r)
        {
            while (r.stack.Count > 0)
            {
                IEnumerator current = r.stack.Peek();
                if (!current.MoveNext())
                {
                    if (r.stack.Count > 0)
                    {
                        Dispose(r.stack.Pop());
                    }
                    continue;
                }
                IEnumerator nested = current.Current as IEnumerator;
                if (nested == null)
                {
                    return true;
                }
                r.stack.Push(nested);
            }
            return false;
        }

        private static void Dispose(IEnumerator routine)
        {
            System.IDisposable disposable = routine as System.IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
