// Stand-in for the Unity engine's Camera (orthographic, on the 1080 x 1920 screen) and Input (a mouse that a test moves and presses).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera draws nothing; it maps screen pixels to world units. Cameras here are orthographic
    /// unless told otherwise (the game is 2D).</summary>
    public class Camera : Behaviour, IEngineComponent
    {
        private static readonly List<Camera> s_Active = new List<Camera>();

        static Camera() { EngineLoop.s_OnReset += () => s_Active.Clear(); }

        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private Color m_BackgroundColor = new Color(49 / 255f, 77 / 255f, 121 / 255f, 5 / 255f);

        /// <summary>The first enabled camera, on an active object tagged "MainCamera"; null when there is none.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in s_Active) if (c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        /// <summary>Half the height of the view, in world units.</summary>
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        /// <summary>Width over height of the screen.</summary>
        public float aspect => (float)Screen.width / Screen.height;
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }

        /// <summary>Screen pixels (x, y; z the distance in front of the camera) to a world point. Orthographic:
        /// the screen centre is the camera's position, the screen height spans 2 * orthographicSize units.
        /// Perspective: Unity's default 60 degree vertical field of view.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = m_Orthographic ? m_OrthographicSize : position.z * Mathf.Tan(30f * Mathf.Deg2Rad);
            float nx = position.x / Screen.width * 2f - 1f;
            float ny = position.y / Screen.height * 2f - 1f;
            var local = new Vector3(nx * halfHeight * aspect, ny * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        void IEngineComponent.OnActivate() { if (!s_Active.Contains(this)) s_Active.Add(this); }
        void IEngineComponent.OnDeactivate() => s_Active.Remove(this);
    }

    /// <summary>The mouse, as set by a test through SetMouse. GetMouseButtonDown/Up are true from
    /// the change until the end of the frame that EngineLoop.Step runs next (or is running).</summary>
    public static class Input
    {
        private static Vector3 s_Position;
        private static readonly bool[] s_Held = new bool[3];
        private static readonly bool[] s_Down = new bool[3];
        private static readonly bool[] s_Up = new bool[3];

        static Input()
        {
            EngineLoop.s_OnEndOfFrame += ClearEdges;
            EngineLoop.s_OnReset += () => { ClearEdges(); Array.Clear(s_Held); s_Position = Vector3.zero; };
        }

        /// <summary>Moves the mouse to 'position' (screen pixels) with 'button' (0 left, 1 right, 2 middle)
        /// pressed or not; a change of state makes the down or up edge of the next frame.</summary>
        public static void SetMouse(Vector3 position, bool pressed, int button = 0)
        {
            s_Position = new Vector3(position.x, position.y, 0f);
            if (pressed && !s_Held[button]) s_Down[button] = true;
            if (!pressed && s_Held[button]) s_Up[button] = true;
            s_Held[button] = pressed;
        }

        public static Vector3 mousePosition => s_Position;
        public static bool GetMouseButton(int button) => Valid(button) && s_Held[button];
        public static bool GetMouseButtonDown(int button) => Valid(button) && s_Down[button];
        public static bool GetMouseButtonUp(int button) => Valid(button) && s_Up[button];

        private static bool Valid(int button)
        {
            if (button >= 0 && button < 3) return true;
            throw new ArgumentException("Invalid mouse button index.");
        }

        private static void ClearEdges() { Array.Clear(s_Down); Array.Clear(s_Up); }
    }
}
