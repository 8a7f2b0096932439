// Stand-in for the Unity engine's player loop. The program that hosts the client calls EngineLoop.Step once
// per frame; a frame runs, in the engine's order: Start (scripts not yet started), FixedUpdate (at
// Time.fixedDeltaTime steps), Update, Invoke calls, coroutines, LateUpdate, end-of-frame coroutines,
// and the Destroy calls that are due. SetKey holds or releases a key and TypeText types, as the player would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float time, repeat;
        }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        static bool inEndOfFrame;
        static float fixedTime;

        // Set by Application.Quit: the host stops stepping.
        public static bool quitRequested { get; internal set; }

        // Holds (down = true) or releases a key; Input sees the change from the next Step on.
        public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);

        // Types text as the player would; Input.inputString holds it from the next Step on.
        public static void TypeText(string text) => Input.Type(text);

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            SceneManagement.SceneManager.LoadPending();
            foreach (MonoBehaviour b in Behaviours())
                if (b.live && !b.started) b.RunStart();
            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f; fixedTime -= Time.fixedDeltaTime)
                Run("FixedUpdate");
            Run("Update");
            foreach (Invocation i in invocations.ToArray())
            {
                if (!i.owner) invocations.Remove(i);
                else if (Time.time >= i.time)
                {
                    if (i.repeat < 0f) invocations.Remove(i);
                    else i.time += i.repeat;
                    i.owner.Call(i.method);
                }
            }
            RunCoroutines();
            Run("LateUpdate");
            inEndOfFrame = true;
            RunCoroutines();
            inEndOfFrame = false;
            foreach (var d in destroys.ToArray())
            {
                if (Time.time < d.time) continue;
                destroys.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours() => GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

        internal static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.awoken) b.Call(message);
        }

        static void Run(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.live && b.started) b.Call(message);
        }

        internal static void QueueDestroy(Object obj, float time) => destroys.Add((obj, time));

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
            => invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, repeat = repeat });

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in coroutines.Where(match).ToArray())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        // Runs a coroutine up to its next yield; a yielded IEnumerator runs nested, to its end, before the outer one goes on.
        static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = yielded;
                co.readyFrame = Time.frameCount + (yielded is WaitForEndOfFrame && !inEndOfFrame ? 0 : 1);
                if (yielded is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner) StopCoroutines(c => c == co);
                else if (Ready(co)) Advance(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            if (inEndOfFrame != co.waitingOn is WaitForEndOfFrame || Time.frameCount < co.readyFrame) return false;
            switch (co.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= co.resumeTime;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
    }
}
