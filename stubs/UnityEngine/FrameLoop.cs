// A stand-in for the Unity engine, written for this project: the frame loop that the host drives,
// with game time, coroutines and the main thread's SynchronizationContext.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The host's part: each Step is one frame. Continuations posted to the loop's
    /// SynchronizationContext run in the next step, as on Unity's main thread.
    /// </summary>
    public static class FrameLoop
    {
        private static readonly MainThreadContext context = new MainThreadContext();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void Step(float deltaTime)
        {
            OnMainThread(() =>
            {
                Time.frameCount++;
                Time.deltaTime = deltaTime;
                Time.time += deltaTime;
                Debug.drawnLines.Clear();
                context.RunPosted();
                var behaviours = Behaviours();
                foreach (var behaviour in behaviours.Where(b => !b.started))
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                foreach (var behaviour in behaviours) behaviour.Call("Update");
                foreach (var coroutine in coroutines.ToArray()) coroutine.Step(false);
                coroutines.RemoveAll(c => c.done);
                foreach (var animator in GameObject.scene.ToArray().Select(g => g.GetComponent<Animator>()).Where(a => a != null))
                    animator.Advance();
            });
        }

        /// <summary>Sends OnApplicationQuit to every behaviour in the scene.</summary>
        public static void Quit() => OnMainThread(() => { foreach (var behaviour in Behaviours()) behaviour.Call("OnApplicationQuit"); });

        /// <summary>Empties the scene: its objects and their coroutines.</summary>
        public static void Clear()
        {
            GameObject.scene.Clear();
            coroutines.Clear();
        }

        internal static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Step(true);
            return coroutine;
        }

        private static MonoBehaviour[] Behaviours() =>
            GameObject.scene.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();

        private static void OnMainThread(Action frame)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { frame(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted =
                new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was posted before this call; an exception is logged as an error.</summary>
            public void RunPosted()
            {
                for (int count = posted.Count; count > 0 && posted.TryDequeue(out var item); count--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogError(e); }
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// A running coroutine: a stack of IEnumerators, the innermost on top, and what it waits for.
    /// </summary>
    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waitingFor;
        private float resumeAt;
        private int lastFrame;
        internal bool done;

        internal Coroutine(IEnumerator routine) => routines.Push(routine);

        /// <summary>
        /// Runs the routine to its next yield when it starts or its wait is over, at most once a
        /// frame; an exception is logged as an error and stops it.
        /// </summary>
        internal void Step(bool starting)
        {
            if (done || (!starting && lastFrame == Time.frameCount)) return;
            try
            {
                bool ready = starting || waitingFor switch
                {
                    WaitForSeconds _ => Time.time >= resumeAt,
                    WaitUntil until => until.predicate(),
                    Coroutine other => other.done,
                    _ => true,
                };
                if (!ready) return;
                lastFrame = Time.frameCount;
                while (!done)
                {
                    var routine = routines.Peek();
                    if (!routine.MoveNext())
                    {
                        routines.Pop();
                        done = routines.Count == 0;
                        continue;
                    }
                    if (routine.Current is IEnumerator nested)
                    {
                        routines.Push(nested);
                        continue;
                    }
                    waitingFor = routine.Current;
                    if (waitingFor is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                done = true;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }
}
