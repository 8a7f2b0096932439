// Stand-in for the Unity engine: MonoBehaviour, the base of the client's scripts. The engine calls their
// Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy by name (EngineLoop drives the frames), and
// runs their coroutines and Invoke calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (messages)
            {
                if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                return messages[(type, name)] = found;
            }
        }

        internal override void Send(string message) => Call(message);

        // Calls a parameterless method by name, as the engine calls its messages; an exception is logged, not thrown.
        internal object Call(string method)
        {
            MethodInfo m = FindMethod(GetType(), method);
            if (m == null) return null;
            try
            {
                return m.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal void RunStart()
        {
            started = true;
            if (Call("Start") is IEnumerator routine) StartCoroutine(routine);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => EngineLoop.StartCoroutine(this, (IEnumerator)Call(methodName), methodName);

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(c => c.owner == this && c.routine == routine);

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(c => c == routine);

        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(c => c.owner == this && c.methodName == methodName);

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(c => c.owner == this);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        /// <summary>
        /// The rate is not checked here: a rate of 0 calls the method every frame, because its due
        /// time never moves, and a negative rate acts like Invoke. Unity throws a UnityException
        /// for a negative rate.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        internal override void OnBecameInactive()
        {
            base.OnBecameInactive();
            StopAllCoroutines();
        }
    }
}
