/*
 * Lets any thread queue an action to run on Unity's main thread. Each frame, Update drains the
 * thread-safe queue, running the jobs in order and skipping null ones.
 */
using System.Collections.Concurrent;
using UnityEngine;

namespace Obletro.Utilities
{
    public class UnityMainThread : MonoBehaviour
    {
        public static UnityMainThread Instance {
            get
            {
                if (instance == null)
                {
                    // The object is created on first access, and that first access must happen on
                    // the main thread, because Unity objects can only be created there.
                    instance = new GameObject("UnityMainThread").AddComponent<UnityMainThread>();
                }
                return instance;
            }
        }
        
        private static UnityMainThread instance = null;

        private readonly ConcurrentQueue<System.Action> jobs = new ConcurrentQueue<System.Action>();

        public void AddJob(System.Action newJob)
        {
            jobs.Enqueue(newJob);
        }
        
        private void Update() {
            while (jobs.TryDequeue(out var job)) {
                job?.Invoke ();
            }
        }
    }
}
