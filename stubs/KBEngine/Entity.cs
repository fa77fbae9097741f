// Stand-in for the KBEngine client plugin's entity: the client copy of a server object, with its
// defined properties and the hooks the game's entity classes override.
using System.Collections.Generic;
using UnityEngine;

namespace KBEngine
{
    /// <summary>
    /// Created by KBEngineApp from the server's create message, by class name. A property change
    /// from the server calls set_&lt;name&gt;(old) where the class has one; setDefinedProperty is
    /// local only.
    /// </summary>
    public class Entity
    {
        public int id;
        public string className;
        public object renderObj;
        public Vector3 position;
        public Vector3 direction;

        readonly Dictionary<string, object> _defined = new Dictionary<string, object>();

        public bool isPlayer()
        {
            return KBEngineApp.app != null && KBEngineApp.app.player() == this;
        }

        public object getDefinedProperty(string name)
        {
            object value;
            _defined.TryGetValue(name, out value);
            return value;
        }

        public void setDefinedProperty(string name, object value)
        {
            _defined[name] = value;
        }

        /// <summary>
        /// Calls a method of this entity's base part on the server.
        /// </summary>
        public void baseCall(string methodName, params object[] args)
        {
            KBEngineApp.app.send("base", id, methodName, args);
        }

        /// <summary>
        /// Calls a method of this entity's cell part (its part in a match) on the server.
        /// </summary>
        public void cellCall(string methodName, params object[] args)
        {
            KBEngineApp.app.send("cell", id, methodName, args);
        }

        public virtual void __init__() { }
        public virtual void onDestroy() { }
        public virtual void onEnterWorld() { }
        public virtual void onLeaveWorld() { }
        public virtual void onEnterSpace() { }
        public virtual void onLeaveSpace() { }
        public virtual void set_position(object old) { }
        public virtual void set_direction(object old) { }
        public virtual void onUpdateVolatileData() { }
    }
}
