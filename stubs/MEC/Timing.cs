// Stand-in for MEC, More Effective Coroutines (MovementEffects): coroutines of IEnumerator<float>
// run by one Timing MonoBehaviour that the player loop drives. A yielded float is the time to wait
// until; a past time, such as 0, waits for the next tick of the coroutine's segment.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
    public enum Segment { Update, SlowUpdate }

    public struct CoroutineHandle
    {
        internal int id;
    }

    public class Timing : MonoBehaviour
    {
        private class Routine
        {
            public IEnumerator<float> steps;
            public Segment segment;
            public string tag;
            public int id;
            public float until;
        }

        private static Timing instance;
        private static int lastId;
        private readonly List<Routine> routines = new List<Routine>();
        private float lastSlowUpdate;

        public float TimeBetweenSlowUpdateCalls = 1f / 7f;

        /// <summary>Made on first use.</summary>
        public static Timing Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("Timing").AddComponent<Timing>();
                return instance;
            }
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag = null) => RunCoroutine(coroutine, Segment.Update, tag);

        /// <summary>The first step runs at once.</summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment, string tag = null)
        {
            var r = new Routine { steps = coroutine, segment = segment, tag = tag, id = ++lastId };
            Instance.routines.Add(r);
            Instance.Step(r);
            return new CoroutineHandle { id = r.id };
        }

        public static CoroutineHandle CallDelayed(float delay, Action action) => RunCoroutine(Delayed(delay, action));

        private static IEnumerator<float> Delayed(float delay, Action action)
        {
            yield return Time.time + delay;
            action();
        }

        public static int KillCoroutines() => Kill(r => true);
        public static int KillCoroutines(string tag) => Kill(r => r.tag == tag);
        public static int KillCoroutines(CoroutineHandle handle) => handle.id == 0 ? 0 : Kill(r => r.id == handle.id);

        private static int Kill(Predicate<Routine> match) => instance == null ? 0 : instance.routines.RemoveAll(match);

        private void Step(Routine r)
        {
            if (r.steps.MoveNext()) r.until = r.steps.Current;
            else routines.Remove(r);
        }

        private void Tick(Segment segment)
        {
            foreach (var r in routines.ToArray())
            {
                if (r.segment == segment && r.until <= Time.time && routines.Contains(r)) Step(r);
            }
        }

        private void Update()
        {
            Tick(Segment.Update);
            // The small margin keeps float rounding from skipping a tick that is due.
            if (Time.time - lastSlowUpdate + 1e-4f >= TimeBetweenSlowUpdateCalls)
            {
                lastSlowUpdate = Time.time;
                Tick(Segment.SlowUpdate);
            }
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
