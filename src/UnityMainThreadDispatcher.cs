/*
 * Queue of actions that other threads add with Enqueue and that Update runs in order, with both
 * taking a lock on the queue. Update must be called on Unity's main thread for queued work to run
 * there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public static class UnityMainThreadDispatcher
{
    private static readonly Queue<Action> _queue = new Queue<Action>();

    public static void Update()
    {
        lock (_queue)
        {
            // Actions run while the lock is held, so an Enqueue from another thread waits until
            // the queue is empty. Null entries are skipped.
            while (_queue.Count > 0)
                _queue.Dequeue()?.Invoke();
        }
    }

    public static void Enqueue(Action action)
    {
        lock (_queue)
        {
            _queue.Enqueue(action);
        }
    }
}
