// Part of the stand-in of the Unity engine (stubs/Unity): Component, Behaviour and MonoBehaviour (messages
// and coroutines run by the stand-in's player loop, Engine.cs).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject { get { return go; } }

        public Transform transform { get { return go.transform; } }

        internal override string GetName() { return go != null ? go.name : base.GetName(); }

        internal override void SetName(string value)
        {
            if (go != null) go.name = value;
            else base.SetName(value);
        }

        public T GetComponent<T>() { return go.GetComponent<T>(); }

        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }

        // Hooks of the player loop; MonoBehaviour turns them into Unity's messages.
        internal virtual void OnAwake() { }

        internal virtual void OnEnabled() { }

        internal virtual void OnDisabled() { }

        internal virtual void OnDestroyed() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !destroyed && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void OnAwake() { Engine.Message(this, "Awake"); }

        internal override void OnEnabled() { Engine.Message(this, "OnEnable"); }

        internal override void OnDisabled() { Engine.Message(this, "OnDisable"); }

        internal override void OnDestroyed() { Engine.Message(this, "OnDestroy"); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName)
        {
            // A method that is not found, or that returns no IEnumerator, gives null here with
            // nothing logged, whereas Unity logs an error that the coroutine couldn't be started.
            IEnumerator routine = Engine.Message(this, methodName) as IEnumerator;
            return routine == null ? null : Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
    }
}
