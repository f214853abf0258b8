// Stand-in for the Unity engine's scripts: MonoBehaviour, coroutines and the yield instructions.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    // Completes when isDone turns true; a coroutine that yields it waits until then.
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        public virtual bool isDone => m_IsDone;
        /// <summary>
        /// This is only ever 0 or 1 here. Unity reports intermediate progress while the operation
        /// runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        // Marks the operation done; call on the main thread.
        internal void Complete() { m_IsDone = true; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly string m_MethodName;
        internal object m_Wait;
        internal float m_WaitUntil;
        internal int m_ResumeFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner; m_MethodName = methodName;
            m_Stack.Push(routine);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<EngineLoop.Invocation> m_Invokes = new List<EngineLoop.Invocation>();


        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            return EngineLoop.StartCoroutine(this, (IEnumerator)m.Invoke(this, args), methodName);
        }
        // As in Unity: by name stops only the coroutines started by name.
        public void StopCoroutine(string methodName)
        {
            foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) EngineLoop.StopCoroutine(c);
        }
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) EngineLoop.StopCoroutine(c); }

        public void Invoke(string methodName, float time) => m_Invokes.Add(new EngineLoop.Invocation(methodName, Time.time + time, -1));
        public void CancelInvoke() => m_Invokes.Clear();
        public void CancelInvoke(string methodName) => m_Invokes.RemoveAll(i => i.m_Method == methodName);

    }
}
