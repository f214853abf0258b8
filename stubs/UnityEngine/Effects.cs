// Stand-in for the Unity engine's effect components (renderers, particles, animation, audio): they keep their state and draw nothing.
using System;

namespace UnityEngine
{
    /// <summary>Base of the renderers: a component with its own enabled switch, as in Unity.</summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class SpriteMask : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    /// <summary>Keeps its points and colours. A new line has two points, (0,0,0) and (0,0,1), as in Unity.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;

        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }

        /// <summary>Growing the count adds points at the origin; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError($"LineRenderer.SetPosition index {index} out of bounds"); return; }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError($"LineRenderer.GetPosition index {index} out of bounds"); return Vector3.zero; }
            return m_Positions[index];
        }

        /// <summary>Sets the first positionCount points from the array (Unity does not change the count here).</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }

    /// <summary>Draws nothing, so it has no points: Clear only exists to be called.</summary>
    public class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    /// <summary>Remembers whether it plays, from Play until Stop; Play and Stop include the child systems, as in Unity.</summary>
    public class ParticleSystem : Component
    {
        private bool m_Playing;

        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => p.m_Playing = true);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => Each(withChildren, p => p.m_Playing = false);

        private void Each(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren || gameObject == null) { act(this); return; }
            foreach (var p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }

    /// <summary>The legacy animation component: remembers the clip it plays, from Play until Stop.</summary>
    public class Animation : Behaviour
    {
        private string m_Playing;
        public bool Play(string animation) { m_Playing = animation; return true; }
        public void Stop() { m_Playing = null; }
    }

    /// <summary>Remembers the state last asked for.</summary>
    public class Animator : Behaviour
    {
        private string m_State;
        public void Play(string stateName) { m_State = stateName; }
    }

    /// <summary>Prints one line for each clip it plays.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            Print(clip);
        }

        private void Print(AudioClip clip) => Console.WriteLine("AudioSource: play " + clip.name);
    }
}
