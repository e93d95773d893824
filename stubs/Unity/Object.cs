// Part of the stand-in of the Unity engine (stubs/Unity): the base of every engine object, with Unity's
// null rules (a destroyed object equals null), Destroy and Instantiate; and ScriptableObject.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int instanceId = System.Threading.Interlocked.Increment(ref lastId);
        string objectName = "";
        internal bool destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }

        internal virtual string GetName() { return objectName; }

        internal virtual void SetName(string value) { objectName = value; }

        public int GetInstanceID() { return instanceId; }

        public override int GetHashCode() { return instanceId; }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (otherObject == null && other != null && !(other is Object))
                return false;
            return CompareBaseObjects(this, otherObject);
        }

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null, rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return lhs.destroyed;
            if (lhsNull) return rhs.destroyed;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }

        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

        public static implicit operator bool(Object exists) { return (object)exists != null && !exists.destroyed; }

        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }

        /// <summary>
        /// Marks nothing, since this stub keeps no record of the target, while Unity exempts such
        /// an object from being destroyed when a scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent); }

        internal Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = System.Threading.Interlocked.Increment(ref lastId);
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.Message(instance, "Awake");
            Engine.Message(instance, "OnEnable");
            return instance;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
