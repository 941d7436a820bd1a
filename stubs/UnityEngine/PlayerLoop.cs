// Stand-in for the Unity engine (UnityEngine): the player loop that the host steps one frame at a
// time, coroutines, game time and 2D physics with gravity and no collisions. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's side of the engine: a frame steps physics, calls Start once before a behaviour's
    /// first Update, calls Update, then resumes coroutines.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        internal static int frameCount;

        /// <summary>
        /// Empties the scene and sets time back to zero.
        /// </summary>
        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            started.Clear();
            frameCount = 0;
            Time.now = 0;
            Application.targetFrameRate = 60;
        }

        public static void Frame()
        {
            frameCount++;
            Time.deltaTime = 1f / Application.targetFrameRate;
            Time.now += Time.deltaTime;
            Input.NextFrame();
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>()) body.Step(Time.deltaTime);
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(started.Add)) Call(behaviour, "Start");
            foreach (MonoBehaviour behaviour in behaviours) Call(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.stopped && coroutine.Ready()) coroutine.Next();
            }
            coroutines.RemoveAll(c => c.stopped);
        }

        /// <summary>
        /// Sends OnApplicationPause to every behaviour, as when the app goes to the background and back.
        /// </summary>
        public static void SendApplicationPause(bool pauseStatus)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>()) Call(behaviour, "OnApplicationPause", pauseStatus);
        }

        internal static void Call(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Next();
            return coroutine;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return PlayerLoop.Start(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator routine;
        private int yieldFrame;
        private double resumeTime;
        internal bool stopped;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        /// <summary>
        /// Whatever was yielded waits at least for the next frame.
        /// </summary>
        internal bool Ready()
        {
            if (PlayerLoop.frameCount <= yieldFrame) return false;
            if (routine.Current is WaitUntil until) return until.predicate();
            return Time.now + 1e-6 >= resumeTime;
        }

        internal void Next()
        {
            if (!routine.MoveNext())
            {
                stopped = true;
                return;
            }
            yieldFrame = PlayerLoop.frameCount;
            resumeTime = Time.now + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class Time
    {
        internal static double now;

        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    /// <summary>
    /// Mass 1 and gravity 9.81 for bodies that are not kinematic; position follows velocity.
    /// </summary>
    public class Rigidbody2D : Component
    {
        private Vector2 force;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        /// <summary>
        /// An impulse changes the velocity at once; a force acts over the next step.
        /// </summary>
        public void AddForce(Vector2 value, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += value;
            else force += value;
        }

        internal void Step(float deltaTime)
        {
            if (!isKinematic) velocity += (force + new Vector2(0, -9.81f)) * deltaTime;
            force = Vector2.zero;
            transform.position += (Vector3)(velocity * deltaTime);
        }
    }
}
