// Stand-in for the Unity engine (UnityEngine): Time and the frame loop that the host calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)FrameLoop.time; } }
        public static float deltaTime { get { return FrameLoop.deltaTime; } }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1;
    }

    public static class Application
    {
        /// <summary>Closes the game: every object goes, with OnDisable and OnDestroy, as the player does on quitting.</summary>
        public static void Quit() { FrameLoop.UnloadScene(true); }
    }

    /// <summary>
    /// The engine's player loop, run by the host. A frame is 1/60 s of game time times
    /// Time.timeScale: pending Starts; the fixed steps that game time has accrued (FixedUpdate,
    /// physics, WaitForFixedUpdate routines); Update; routines waiting on null or on time;
    /// animators; navigation agents; LateUpdate; WaitForEndOfFrame routines; deferred destroys;
    /// scene loads.
    /// </summary>
    public static class FrameLoop
    {
        public const float FrameSeconds = 1f / 60f;

        internal static double time, frameTime, fixedTime, realTime;
        internal static float deltaTime;
        internal static int phase;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Behaviour> pendingStarts = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();

        /// <summary>Fired once each frame before any script runs: the host delivers its input here.</summary>
        public static event Action BeforeFrame;

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs as many frames as make these seconds at 60 frames a second.</summary>
        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Ceiling(seconds / FrameSeconds - 1e-6));
        }

        public static void Frame()
        {
            BeforeFrame?.Invoke();
            float dt = FrameSeconds * Time.timeScale;
            realTime += FrameSeconds;
            frameTime += dt;
            RunStarts();
            while (Time.timeScale > 0 && fixedTime + Time.fixedDeltaTime <= frameTime + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                time = fixedTime;
                deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                ResumeRoutines(1);
                RunStarts();
            }
            time = frameTime;
            deltaTime = dt;
            Broadcast("Update");
            ResumeRoutines(0);
            foreach (var b in Behaviours())
            {
                if (b.Running)
                {
                    (b as Animator)?.Advance(dt);
                }
            }
            foreach (var b in Behaviours())
            {
                if (b.Running)
                {
                    (b as AI.NavMeshAgent)?.Step(dt);
                }
            }
            Broadcast("LateUpdate");
            ResumeRoutines(2);
            RunDestroys();
            Input.EndFrame();
            SceneManager.RunPendingLoad();
        }

        /// <summary>Clears the whole world at once: objects, time, input, pending work and the prefs cache.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all)
            {
                go.destroyed = true;
                foreach (var c in go.components)
                {
                    c.destroyed = true;
                }
            }
            GameObject.all.Clear();
            Physics.Clear();
            coroutines.Clear();
            pendingStarts.Clear();
            destroys.Clear();
            time = frameTime = fixedTime = realTime = 0;
            deltaTime = 0;
            Time.timeScale = 1;
            Input.Clear();
            PlayerPrefs.Forget();
            SceneManager.Clear();
        }

        static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in GameObject.all)
            {
                foreach (var c in go.components)
                {
                    if (c is Behaviour b)
                    {
                        list.Add(b);
                    }
                }
            }
            return list;
        }

        static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                var list = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (var b in list)
                {
                    if (!b.started && b.Running)
                    {
                        b.started = true;
                        Lifecycle.Send(b, "Start");
                    }
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var b in Behaviours())
            {
                if (b.Running && b.started)
                {
                    Lifecycle.Send(b, message);
                }
            }
        }

        static void ResumeRoutines(int kind)
        {
            phase++;
            foreach (var co in coroutines.ToArray())
            {
                if (!co.done && co.lastPhase != phase && co.Kind == kind && co.Due)
                {
                    if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                    {
                        co.done = true;
                        continue;
                    }
                    co.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, double>(obj, frameTime + delay));
        }

        static void RunDestroys()
        {
            var due = destroys.FindAll(d => d.Value <= frameTime + 1e-9);
            destroys.RemoveAll(d => d.Value <= frameTime + 1e-9);
            foreach (var d in due)
            {
                Lifecycle.DestroyNow(d.Key);
            }
        }

        /// <summary>Destroys every object that DontDestroyOnLoad does not keep (all of them when quitting), with their OnDisable and OnDestroy.</summary>
        internal static void UnloadScene(bool quit = false)
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && (quit || !go.keptOnLoad))
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            destroys.RemoveAll(d => d.Key.destroyed);
        }
    }
}
