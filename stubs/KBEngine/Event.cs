// Stand-in for the KBEngine client plugin's event hub: named events queued in two directions, "in"
// (game to network) and "out" (network to game), run when the game processes each queue.
using System.Collections.Generic;
using UnityEngine;
using Handler = System.Collections.Generic.KeyValuePair<object, string>;

namespace KBEngine
{
    /// <summary>
    /// A handler is an object and the name of its method; fireIn and fireOut only queue, and
    /// processInEvents/processOutEvents call every handler of each queued event, in order.
    /// </summary>
    public static class Event
    {
        static readonly Dictionary<string, List<Handler>> _in = new Dictionary<string, List<Handler>>();
        static readonly Dictionary<string, List<Handler>> _out = new Dictionary<string, List<Handler>>();
        static readonly Queue<KeyValuePair<string, object[]>> _inQueue = new Queue<KeyValuePair<string, object[]>>();
        static readonly Queue<KeyValuePair<string, object[]>> _outQueue = new Queue<KeyValuePair<string, object[]>>();

        public static void registerIn(string eventName, object obj, string methodName)
        {
            Register(_in, eventName, obj, methodName);
        }

        public static void registerOut(string eventName, object obj, string methodName)
        {
            Register(_out, eventName, obj, methodName);
        }

        public static void deregisterIn(object obj)
        {
            Deregister(_in, obj);
        }

        public static void deregisterOut(object obj)
        {
            Deregister(_out, obj);
        }

        public static void fireIn(string eventName, params object[] args)
        {
            _inQueue.Enqueue(new KeyValuePair<string, object[]>(eventName, args));
        }

        public static void fireOut(string eventName, params object[] args)
        {
            _outQueue.Enqueue(new KeyValuePair<string, object[]>(eventName, args));
        }

        public static void processInEvents()
        {
            Process(_in, _inQueue);
        }

        public static void processOutEvents()
        {
            Process(_out, _outQueue);
        }

        static void Register(Dictionary<string, List<Handler>> handlers, string eventName, object obj, string methodName)
        {
            List<Handler> list;
            if (!handlers.TryGetValue(eventName, out list))
            {
                handlers[eventName] = list = new List<Handler>();
            }
            list.Add(new Handler(obj, methodName));
        }

        static void Deregister(Dictionary<string, List<Handler>> handlers, object obj)
        {
            foreach (List<Handler> list in handlers.Values)
            {
                list.RemoveAll(h => h.Key == obj);
            }
        }

        // Runs what was queued before the call; events fired by the handlers wait for the next one.
        static void Process(Dictionary<string, List<Handler>> handlers, Queue<KeyValuePair<string, object[]>> queue)
        {
            for (int n = queue.Count; n > 0 && queue.Count > 0; n--)
            {
                KeyValuePair<string, object[]> e = queue.Dequeue();
                List<Handler> list;
                if (!handlers.TryGetValue(e.Key, out list))
                {
                    continue;
                }
                foreach (Handler h in list.ToArray())
                {
                    if (!Wire.Invoke(h.Key, h.Value, e.Value ?? new object[] { null }))
                    {
                        Debug.LogError("KBEngine.Event: no " + h.Value + " for " + e.Key + " on " + h.Key.GetType());
                    }
                }
            }
        }
    }
}
