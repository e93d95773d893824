// Part of the stand-in of the Unity engine (stubs/Unity): the player loop behind StandInPlayer. It keeps the
// objects, sends Unity's messages by name, runs coroutines and Destroy, and completes async work and awaits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool inFrame;

        internal static void Frame()
        {
            if (inFrame) return;
            inFrame = true;
            using UnitySynchronizationContext.Scope mainThread = UnitySynchronizationContext.Enter();
            try
            {
                Time.Advance();
                Input.NextFrame();
                CompleteOperations();
                RunStarts();
                // Only Update and LateUpdate are sent each frame, while Unity also sends
                // FixedUpdate on its fixed time step.
                SendToBehaviours("Update");
                UnitySynchronizationContext.ExecuteTasks();
                Video.VideoPlayer.TickAll();
                ResumeCoroutines(false);
                SendToBehaviours("LateUpdate");
                ResumeCoroutines(true);
                ProcessDestroy();
            }
            finally
            {
                inFrame = false;
            }
        }

        internal static void Reset()
        {
            DestroyAll();
            objects.Clear();
            behaviours.Clear();
            toStart.Clear();
            coroutines.Clear();
            lock (operations) operations.Clear();
            UnitySynchronizationContext.Reset();
            Time.Reset();
            Input.Reset();
            Screen.SetResolution(1280, 720, false);
            Resources.Reset();
            PlayerPrefs.Reset();
            UIElements.VisualElement.Reset();
            Video.VideoPlayer.Reset();
            Microphone.Reset();
        }

        internal static void DestroyAll()
        {
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parent == null) Destroy(g);
            ProcessDestroy();
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Calls a parameterless method by name (a Unity message, StartCoroutine(string)), as Unity does.
        internal static object Message(object target, string name)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, Type.EmptyTypes, null);
                methods[(type, name)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        static void SendToBehaviours(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.started && b.isActiveAndEnabled) Message(b, message);
        }

        static void RunStarts()
        {
            while (toStart.Count > 0)
            {
                MonoBehaviour[] batch = toStart.ToArray();
                toStart.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    if (Message(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
            if (c.go.wasActive) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                c.OnAwake();
            }
            if (c is Behaviour b && b.enabled && c.go.wasActive) Enable(b);
        }

        static void Enable(Behaviour b)
        {
            b.OnEnabled();
            if (b is MonoBehaviour m && !m.started && !toStart.Contains(m)) toStart.Add(m);
        }

        static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.enabled && c.awoken) b.OnDisabled();
            if (c is MonoBehaviour m) StopCoroutines(m, co => true);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || !b.go.wasActive || b.destroyed) return;
            if (b.enabled) Enable(b);
            else b.OnDisabled();
        }

        // Applies a change of activeInHierarchy to an object and its children: Awake/OnEnable or OnDisable.
        internal static void RefreshActive(GameObject g)
        {
            if (g.destroyed) return;
            bool now = g.activeInHierarchy;
            if (now != g.wasActive)
            {
                g.wasActive = now;
                foreach (Component c in g.components.ToArray())
                {
                    if (now) Activate(c);
                    else Deactivate(c);
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
                RefreshActive(child.gameObject);
        }

        internal static void Destroy(Object o)
        {
            if (o != null && !toDestroy.Contains(o)) toDestroy.Add(o);
        }

        static void ProcessDestroy()
        {
            while (toDestroy.Count > 0)
            {
                Object[] batch = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in batch)
                {
                    if (o.destroyed) continue;
                    // A Transform passed to Destroy is dropped here without any message, whereas
                    // Unity logs an error that a Transform can't be destroyed.
                    if (o is GameObject g) DestroyTree(g);
                    else if (o is Component c && !(c is Transform))
                    {
                        DestroyComponent(c);
                        c.go.components.Remove(c);
                    }
                    else if (!(o is Component)) o.destroyed = true;
                }
            }
        }

        static void DestroyTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                DestroyComponent(c);
            foreach (Transform child in g.transform.children.ToArray())
                DestroyTree(child.gameObject);
            Transform parent = g.transform.parentTransform;
            if (parent != null) parent.children.Remove(g.transform);
            objects.Remove(g);
            g.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.go.wasActive && c is Behaviour b && b.enabled && c.awoken) Guard(b.OnDisabled);
            if (c.awoken) Guard(c.OnDestroyed);
            c.destroyed = true;
            if (c is MonoBehaviour m)
            {
                behaviours.Remove(m);
                toStart.Remove(m);
                StopCoroutines(m, co => true);
            }
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original is GameObject g) return CloneHierarchy(g, parent);
            if (original is Component c) return CloneHierarchy(c.go, parent).components[c.go.components.IndexOf(c)];
            return original.CloneObject();
        }

        // The copy is built as an asset (no messages), its serializable fields copied, then woken as one tree.
        static GameObject CloneHierarchy(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map);
            copy.transform.SetParent(parent, false);
            copy.asset = false;
            RefreshActive(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.tag = source.tag;
            copy.active = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = (Component)Activator.CreateInstance(source.components[i].GetType(), true);
                c.go = copy;
                copy.components.Add(c);
                if (c is MonoBehaviour b) behaviours.Add(b);
                map[source.components[i]] = c;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.asset = false;
            }
            return copy;
        }

        // Find by name or "A/B" path (a leading '/' means from a root); a missing object is made blank once.
        internal static GameObject Find(string path)
        {
            // If no active object matches, an inactive one is also accepted, unlike Unity's
            // GameObject.Find, which only returns active objects.
            GameObject found = Lookup(g => PathMatches(g.transform, path), true) ?? Lookup(g => PathMatches(g.transform, path), false);
            if (found != null) return found;
            // Where Unity's GameObject.Find gives null, this makes a new empty object named after
            // the last path part. For a path such as "A/B", it first finds or makes "A" as the
            // parent, so the same path finds the object next time.
            int slash = path.LastIndexOf('/');
            GameObject blank = new GameObject(path.Substring(slash + 1));
            if (slash > 0) blank.transform.SetParent(Find(path.Substring(0, slash)).transform, false);
            return blank;
        }

        internal static GameObject FindWithTag(string tag)
        {
            // As in Find, inactive objects are accepted when no active one has the tag, and a
            // blank object carrying the tag is made where Unity's FindWithTag gives null.
            GameObject found = Lookup(g => g.tag == tag, true) ?? Lookup(g => g.tag == tag, false);
            if (found != null) return found;
            GameObject blank = new GameObject(tag);
            blank.tag = tag;
            return blank;
        }

        internal static GameObject Lookup(Func<GameObject, bool> match, bool activeOnly)
        {
            foreach (GameObject g in objects)
            {
                if (g.destroyed || IsAsset(g) || (activeOnly && !g.activeInHierarchy)) continue;
                if (match(g)) return g;
            }
            return null;
        }

        static bool IsAsset(GameObject g)
        {
            Transform t = g.transform;
            while (t.parentTransform != null) t = t.parentTransform;
            return t.gameObject.asset;
        }

        static bool PathMatches(Transform t, string path)
        {
            string[] parts = path.Trim('/').Split('/');
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i]) return false;
                t = t.parentTransform;
            }
            return !path.StartsWith("/") || t == null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs the coroutine up to its next yield; a nested IEnumerator runs in place, as in Unity.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = yielded;
                co.frame = Time.frameCount;
                if (yielded is WaitForSeconds w) co.until = Time.time + w.seconds;
                return;
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && (co.wait is WaitForEndOfFrame) == endOfFrame && Ready(co)) Step(co);
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.frameCount > co.frame && Time.time >= co.until;
                case WaitForEndOfFrame _: return true;
                case Coroutine other: return other.done;
                case AsyncOperation operation: return operation.isDone;
                // Any other yield, WaitForFixedUpdate included, resumes on the next frame, whereas
                // Unity resumes WaitForFixedUpdate after the next FixedUpdate.
                default: return Time.frameCount > co.frame;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner && match(co)) co.done = true;
        }

        internal static void AddOperation(AsyncOperation operation)
        {
            lock (operations) operations.Add(operation);
        }

        static void CompleteOperations()
        {
            AsyncOperation[] batch;
            lock (operations) batch = operations.ToArray();
            foreach (AsyncOperation operation in batch)
            {
                if (!operation.IsFinished()) continue;
                lock (operations) operations.Remove(operation);
                operation.Complete();
            }
        }
    }
}
