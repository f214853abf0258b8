// Stand-in for DOTween's core (namespace DG.Tweening): Tween, Tweener, Sequence, DOTween and the frame runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutQuad }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// A running animation. It plays as soon as it is created and advances each frame by
    /// Time.deltaTime; its start values are read when it first runs; when complete it is killed.
    /// A tween whose target object was destroyed is dropped silently.
    /// </summary>
    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal GameObject link;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool isPlaying = true;
        internal bool killed;
        internal bool started;

        private float m_Position;
        private float m_DelayLeft;
        private int m_CompletedLoops;

        /// <summary>Reads the start values.</summary>
        internal abstract void Startup();

        /// <summary>Sets the animated values for time t of one loop (0..duration).</summary>
        internal abstract void Goto(float t);

        /// <summary>Called before a Restart loop plays again.</summary>
        internal virtual void OnLoopRestart() { }

        internal virtual bool TargetGone()
        {
            return !ReferenceEquals(target, null) && target == null || !ReferenceEquals(link, null) && link == null;
        }

        internal void EnsureStarted()
        {
            if (!started)
            {
                started = true;
                Startup();
            }
        }

        /// <summary>Back to the beginning (delay included), start values read again on the next run.</summary>
        internal void ResetTime()
        {
            m_Position = 0;
            m_CompletedLoops = 0;
            m_DelayLeft = delay;
        }

        internal void SetDelay(float seconds)
        {
            delay = seconds;
            m_DelayLeft = seconds;
        }

        /// <summary>Moves the tween on by dt; true when it has completed.</summary>
        internal bool Advance(float dt)
        {
            if (m_DelayLeft > 0)
            {
                m_DelayLeft -= dt;
                if (m_DelayLeft > 0)
                {
                    return false;
                }
                dt = -m_DelayLeft;
                m_DelayLeft = 0;
            }
            EnsureStarted();
            m_Position += dt;
            int guard = 0;
            while (m_Position >= duration)
            {
                GotoLoopTime(duration);
                if (killed)
                {
                    return true;
                }
                m_CompletedLoops++;
                if (loops >= 0 && m_CompletedLoops >= loops)
                {
                    return true;
                }
                m_Position -= duration;
                if (duration <= 0 || ++guard > 1000)
                {
                    // A loop without length plays once per frame.
                    m_Position = 0;
                    if (loopType == LoopType.Restart)
                    {
                        OnLoopRestart();
                    }
                    return false;
                }
                if (loopType == LoopType.Restart)
                {
                    OnLoopRestart();
                }
            }
            GotoLoopTime(m_Position);
            return killed;
        }

        private void GotoLoopTime(float t)
        {
            bool backwards = loopType == LoopType.Yoyo && m_CompletedLoops % 2 == 1;
            Goto(backwards ? duration - t : t);
        }
    }

    /// <summary>A tween of one value, made by the shortcut methods (DOScale, DOMove, DOFade...).</summary>
    public class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        private readonly Action m_Startup;
        private readonly Action<float> m_Apply;

        internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            m_Startup = startup;
            m_Apply = apply;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            if (m_Startup != null)
            {
                m_Startup();
            }
        }

        internal override void Goto(float t)
        {
            float f = duration <= 0 ? 1f : Mathf.Clamp01(t / duration);
            m_Apply(EaseValue(ease, f));
        }

        internal static float EaseValue(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>Tweens, intervals and callbacks played one after another.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        private readonly List<Item> m_Items = new List<Item>();

        internal Sequence()
        {
            TweenManager.Add(this);
        }

        /// <summary>Adds the tween at the current end; the sequence now drives it.</summary>
        public Sequence Append(Tween t)
        {
            if (t == null)
            {
                return this;
            }
            TweenManager.Remove(t);
            m_Items.Add(new Item { at = duration, tween = t });
            duration += t.duration;
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            m_Items.Add(new Item { at = duration, callback = callback });
            return this;
        }

        internal override void Startup() { }

        internal override void Goto(float t)
        {
            foreach (Item item in m_Items)
            {
                if (item.done || t < item.at)
                {
                    continue;
                }
                if (item.callback != null)
                {
                    item.done = true;
                    try
                    {
                        item.callback();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("DOTween: a sequence callback threw: " + e);
                    }
                    if (killed)
                    {
                        return;
                    }
                    continue;
                }
                Tween tw = item.tween;
                if (tw.TargetGone())
                {
                    killed = true;
                    return;
                }
                tw.EnsureStarted();
                float local = Math.Min(t - item.at, tw.duration);
                tw.Goto(local);
                if (local >= tw.duration)
                {
                    item.done = true;
                }
            }
        }

        /// <summary>Each loop starts over: the tweens already run go back to their start values.</summary>
        internal override void OnLoopRestart()
        {
            for (int i = m_Items.Count - 1; i >= 0; i--)
            {
                Item item = m_Items[i];
                item.done = false;
                if (item.tween != null && item.tween.started && !item.tween.TargetGone())
                {
                    item.tween.Goto(0);
                }
            }
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens whose target is the given object; returns how many.</summary>
        public static int Kill(object targetOrId)
        {
            return TweenManager.KillTarget(targetOrId);
        }
    }

    /// <summary>Controls on any tween.</summary>
    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null)
            {
                t.isPlaying = false;
            }
            return t;
        }

        /// <summary>-1 loops for ever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && !t.started)
            {
                t.loops = loops == 0 ? 1 : loops;
            }
            return t;
        }

        /// <summary>Kills the tween once the linked object is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null)
            {
                t.link = gameObject;
            }
            return t;
        }

        /// <summary>Reads the start values now instead of at the first frame.</summary>
        public static void ForceInit(this Tween t)
        {
            if (t != null && !t.killed)
            {
                t.EnsureStarted();
            }
        }

        /// <summary>Points along a path tween: <paramref name="subdivisionsXSegment"/> per segment of a curved path.</summary>
        public static Vector3[] PathGetDrawPoints(this Tween t, int subdivisionsXSegment = 10)
        {
            PathTween path = t as PathTween;
            return path == null ? null : path.GetDrawPoints(subdivisionsXSegment);
        }
    }

    /// <summary>The list of running tweens, advanced by a hidden runner object each frame.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> s_Active = new List<Tween>();
        private static TweenRunner s_Runner;

        internal static void Add(Tween t)
        {
            EnsureRunner();
            s_Active.Add(t);
        }

        internal static void Remove(Tween t)
        {
            s_Active.Remove(t);
        }

        internal static bool IsActive(Tween t)
        {
            return s_Active.Contains(t);
        }

        internal static int KillTarget(object target)
        {
            if (target == null)
            {
                return 0;
            }
            int n = 0;
            foreach (Tween t in s_Active)
            {
                if (!t.killed && !ReferenceEquals(t.target, null) && ReferenceEquals(t.target, target))
                {
                    t.killed = true;
                    n++;
                }
            }
            s_Active.RemoveAll(t => t.killed);
            return n;
        }

        private static void EnsureRunner()
        {
            if (s_Runner == null)
            {
                // The engine was reset (or this is the first tween): what ran before is gone.
                foreach (Tween t in s_Active)
                {
                    t.killed = true;
                }
                s_Active.Clear();
                GameObject go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<TweenRunner>();
            }
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in s_Active.ToArray())
            {
                if (t.killed)
                {
                    continue;
                }
                if (t.TargetGone())
                {
                    t.killed = true;
                    continue;
                }
                if (!t.isPlaying)
                {
                    continue;
                }
                try
                {
                    if (t.Advance(dt))
                    {
                        t.killed = true;
                    }
                }
                catch (Exception e)
                {
                    // The target went away during the step (or a setter threw): drop the tween.
                    t.killed = true;
                    Debug.LogWarning("DOTween: tween dropped: " + e.Message);
                }
            }
            s_Active.RemoveAll(t => t.killed);
        }
    }

    /// <summary>The hidden object whose Update advances the tweens.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }
    }
}
