// Shared helper of the service stand-ins (Firebase, Facebook, ads, OneSignal): a hidden runner that does their work a frame later or on the engine's main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace StubServices
{
    /// <summary>
    /// Hidden component on a GameObject kept across scene loads. Created on first use and again after
    /// the engine destroyed it (a reset ends the "app session": pending work is dropped with it).
    /// </summary>
    internal sealed class ServiceRunner : MonoBehaviour
    {
        private static ServiceRunner s_Current;

        private ConcurrentQueue<Action> m_MainThread;
        private List<KeyValuePair<int, Action>> m_Later;

        /// <summary>The live runner; must be asked on the main thread.</summary>
        internal static ServiceRunner Current
        {
            get
            {
                if (s_Current == null)
                {
                    GameObject go = new GameObject("ServiceRunner");
                    go.hideFlags = HideFlags.HideInHierarchy;
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    s_Current = go.AddComponent<ServiceRunner>();
                }
                return s_Current;
            }
        }

        private ConcurrentQueue<Action> MainThreadQueue
        {
            get
            {
                if (m_MainThread == null) m_MainThread = new ConcurrentQueue<Action>();
                return m_MainThread;
            }
        }

        /// <summary>Runs the action in the runner's Update of the next frame.</summary>
        internal static void NextFrame(Action action)
        {
            ServiceRunner runner = Current;
            if (runner.m_Later == null) runner.m_Later = new List<KeyValuePair<int, Action>>();
            runner.m_Later.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
        }

        /// <summary>Queues the action for this runner's next Update; safe from any thread.</summary>
        internal void Post(Action action)
        {
            MainThreadQueue.Enqueue(action);
        }

        private void Update()
        {
            if (m_Later != null && m_Later.Count > 0)
            {
                int frame = Time.frameCount;
                List<Action> due = new List<Action>();
                m_Later.RemoveAll(item =>
                {
                    if (item.Key >= frame) return false;
                    due.Add(item.Value);
                    return true;
                });
                foreach (Action action in due) Run(action);
            }
            Action posted;
            while (MainThreadQueue.TryDequeue(out posted)) Run(posted);
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>Static state of a service that lives as long as the current runner (one app session).</summary>
    internal sealed class PerSession<T> where T : class
    {
        private readonly Func<T> m_Create;
        private ServiceRunner m_Owner;
        private T m_Value;

        internal PerSession(Func<T> create)
        {
            m_Create = create;
        }

        internal T Value
        {
            get
            {
                if (m_Owner == null || m_Value == null)
                {
                    m_Owner = ServiceRunner.Current;
                    m_Value = m_Create();
                }
                return m_Value;
            }
        }
    }
}
