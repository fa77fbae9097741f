// Stand-in for the Unity engine's player loop: the host (the example or a test) calls Step once a
// frame. Time is game time, the sum of the steps.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();

        /// <summary>
        /// Set by Application.Quit; the host ends its loop.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        internal static void Add(MonoBehaviour behaviour)
        {
            _behaviours.Add(behaviour);
        }

        static bool Live(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.BeginFrame();
            _behaviours.RemoveAll(b => b.destroyed);
            MonoBehaviour[] frame = _behaviours.ToArray();
            foreach (MonoBehaviour b in frame)
            {
                if (!b.started && Live(b))
                {
                    b.started = true;
                    object routine = b.Send("Start");
                    if (routine is System.Collections.IEnumerator e)
                    {
                        b.StartCoroutine(e);
                    }
                }
            }
            Send(frame, "Update");
            foreach (MonoBehaviour b in frame)
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Coroutine c in b.coroutines.ToArray())
                {
                    if (!c.done && c.Ready)
                    {
                        c.Advance();
                    }
                }
                b.coroutines.RemoveAll(c => c.done);
            }
            Send(frame, "LateUpdate");
            Input.EndFrame();
        }

        static void Send(MonoBehaviour[] frame, string message)
        {
            foreach (MonoBehaviour b in frame)
            {
                if (b.started && Live(b))
                {
                    b.Send(message);
                }
            }
        }

        /// <summary>
        /// The app loses (false) or regains (true) focus.
        /// </summary>
        public static void SetFocus(bool focus)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (!b.destroyed)
                {
                    b.Send("OnApplicationFocus", focus);
                }
            }
        }

        /// <summary>
        /// Destroys every object, so that a test starts from an empty scene.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                Object.Destroy(go);
            }
            _behaviours.Clear();
            QuitRequested = false;
        }
    }
}
