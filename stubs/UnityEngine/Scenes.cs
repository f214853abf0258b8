// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement) and events (UnityEngine.Events).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal string m_Name;
        public string name => m_Name;
    }

    /// <summary>Scenes are not written: a load destroys the objects of the scene left and raises
    /// sceneLoaded, on which the host builds the scene's root. A load takes effect at the end of the frame.</summary>
    public static class SceneManager
    {
        private static Scene s_Active;
        private static readonly List<(string name, AsyncOperation op)> s_Pending = new List<(string, AsyncOperation)>();
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            EngineLoop.s_OnEndOfFrame += Flush;
            EngineLoop.s_OnReset += () => { s_Pending.Clear(); s_Active = default; };
        }

        public static Scene GetActiveScene() => s_Active;
        public static void LoadScene(string sceneName) => s_Pending.Add((sceneName, null));
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_Pending.Add((sceneName, op));
            return op;
        }

        private static void Flush()
        {
            if (s_Pending.Count == 0) return;
            var list = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var (name, op) in list)
            {
                EngineLoop.DestroySceneObjects();
                s_Active = new Scene { m_Name = name };
                Debug.Log("Scene loaded: " + name);
                var handlers = sceneLoaded;
                if (handlers != null)
                    foreach (UnityAction<Scene, LoadSceneMode> h in handlers.GetInvocationList())
                        EngineLoop.Safe(() => h(new Scene { m_Name = name }, LoadSceneMode.Single));
                op?.Complete();
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only (they are not serialized, so a copy starts with none).</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> m_Calls = new List<UnityAction>();
        private List<UnityAction> Calls => m_Calls ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => Calls.Add(call);
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        private List<UnityAction<T0>> Calls => m_Calls ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void Invoke(T0 arg) { foreach (var c in Calls.ToArray()) EngineLoop.Safe(() => c(arg)); }
    }
}
