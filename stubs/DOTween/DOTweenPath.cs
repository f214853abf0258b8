// Stand-in for DOTween's DOTweenPath component (namespace DG.Tweening): moves its object along serialized waypoints.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum PathType { Linear, CatmullRom }

    /// <summary>
    /// Moves the object's world position through <see cref="wps"/> in <see cref="duration"/>
    /// seconds at an even speed. The path starts at the object's position; with
    /// <see cref="isRelative"/> the waypoints are offsets from that start. The tween is made at
    /// Start (or on first use) and plays at once when <see cref="autoPlay"/> is set.
    /// </summary>
    public class DOTweenPath : MonoBehaviour
    {
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.Linear;
        /// <summary>-1 loops for ever.</summary>
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public PathType pathType = PathType.CatmullRom;
        public bool isRelative;
        public bool autoPlay = true;
        public List<Vector3> wps = new List<Vector3>();

        private PathTween m_Tween;
        private bool m_Built;

        /// <summary>The path tween (made on first use if Start has not run).</summary>
        public Tween tween
        {
            get { return Build(); }
        }

        public Tween GetTween()
        {
            return Build();
        }

        /// <summary>
        /// Plays the path again from its start, delay included. With <paramref name="fromHere"/>
        /// the path is laid again from the object's current position.
        /// </summary>
        public void DORestart(bool fromHere = false)
        {
            PathTween t = Build();
            if (fromHere || !t.started)
            {
                t.started = true;
                t.Lay(transform.position);
            }
            t.ResetTime();
            t.Goto(0);
            t.isPlaying = true;
            if (!TweenManager.IsActive(t))
            {
                TweenManager.Add(t);
            }
        }

        private void Start()
        {
            Build();
        }

        private PathTween Build()
        {
            if (m_Tween == null || m_Tween.killed)
            {
                // Only the first tween may play by itself; one made again after a kill waits
                // for DORestart.
                bool play = autoPlay && !m_Built;
                m_Built = true;
                m_Tween = new PathTween(this);
                m_Tween.isPlaying = play;
            }
            return m_Tween;
        }
    }

    /// <summary>The tween a DOTweenPath plays.</summary>
    internal sealed class PathTween : Tween
    {
        private const int k_Samples = 20;

        private readonly DOTweenPath m_Owner;
        private readonly Ease m_Ease;
        private readonly PathType m_Type;
        private readonly bool m_Relative;
        private readonly List<Vector3> m_Waypoints;

        private Vector3 m_Anchor;
        private List<Vector3> m_Points = new List<Vector3>();
        private Vector3[] m_Polyline = new Vector3[0];
        private float[] m_Lengths = new float[0];

        internal PathTween(DOTweenPath owner)
        {
            m_Owner = owner;
            target = owner.transform;
            duration = owner.duration;
            loops = owner.loops == 0 ? 1 : owner.loops;
            loopType = owner.loopType;
            m_Ease = owner.easeType;
            m_Type = owner.pathType;
            m_Relative = owner.isRelative;
            m_Waypoints = owner.wps != null ? new List<Vector3>(owner.wps) : new List<Vector3>();
            SetDelay(owner.delay);
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            Lay(m_Owner.transform.position);
        }

        /// <summary>Lays the path from <paramref name="start"/>.</summary>
        internal void Lay(Vector3 start)
        {
            m_Points = new List<Vector3>();
            m_Points.Add(m_Relative ? Vector3.zero : start);
            m_Points.AddRange(m_Waypoints);
            m_Anchor = m_Relative ? start : Vector3.zero;
            m_Polyline = Sample(k_Samples);
            m_Lengths = new float[m_Polyline.Length];
            for (int i = 1; i < m_Polyline.Length; i++)
            {
                m_Lengths[i] = m_Lengths[i - 1] + Vector3.Distance(m_Polyline[i - 1], m_Polyline[i]);
            }
        }

        internal override void Goto(float t)
        {
            if (m_Polyline.Length == 0)
            {
                return;
            }
            float f = duration <= 0 ? 1f : Mathf.Clamp01(t / duration);
            float d = Tweener.EaseValue(m_Ease, f) * m_Lengths[m_Lengths.Length - 1];
            int i = 1;
            while (i < m_Polyline.Length - 1 && m_Lengths[i] < d)
            {
                i++;
            }
            Vector3 p = m_Polyline[0];
            if (i < m_Polyline.Length)
            {
                float seg = m_Lengths[i] - m_Lengths[i - 1];
                float k = seg > 0 ? Mathf.Clamp01((d - m_Lengths[i - 1]) / seg) : 1f;
                p = m_Polyline[i - 1] + (m_Polyline[i] - m_Polyline[i - 1]) * k;
            }
            m_Owner.transform.position = m_Anchor + p;
        }

        /// <summary>The path's points: the waypoints of a linear path, else n points per segment (offsets when relative).</summary>
        internal Vector3[] GetDrawPoints(int n)
        {
            EnsureStarted();
            return Sample(n);
        }

        private Vector3[] Sample(int perSegment)
        {
            if (m_Type == PathType.Linear || m_Points.Count < 2)
            {
                return m_Points.ToArray();
            }
            perSegment = Mathf.Max(1, perSegment);
            List<Vector3> result = new List<Vector3>();
            int last = m_Points.Count - 1;
            for (int s = 0; s < last; s++)
            {
                Vector3 p0 = m_Points[Mathf.Max(s - 1, 0)];
                Vector3 p1 = m_Points[s];
                Vector3 p2 = m_Points[s + 1];
                Vector3 p3 = m_Points[Mathf.Min(s + 2, last)];
                for (int k = 0; k < perSegment; k++)
                {
                    result.Add(CatmullRom(p0, p1, p2, p3, (float)k / perSegment));
                }
            }
            result.Add(m_Points[last]);
            return result.ToArray();
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return ((p1 * 2f) + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
        }
    }
}
