// Part of the stand-in of the Unity engine (stubs/Unity): VisualElement, the tree of UI Toolkit with its
// classes, inline style, focus and event callbacks. Nothing is laid out or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Add, Insert and Remove go through the content container, while queries and Send walk the
    /// hierarchy children. Send runs every matching callback before it returns.
    /// </summary>
    public class VisualElement : IEventHandler
    {
        sealed class Registration
        {
            public Type type;
            public Delegate callback;
            public TrickleDown phase;
            public object arg;
            public Action<EventBase, Registration> invoke;
        }

        // The element's own part of a control (a ScrollView's content container), left out of `show`.
        internal bool internalPart;
        internal VisualElement hierarchyParent;
        internal readonly List<VisualElement> hierarchyChildren = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        readonly List<Registration> registrations = new List<Registration>();
        readonly IStyle inline = new IStyle();
        readonly IResolvedStyle resolved;
        /// <summary>
        /// There is one focused element for all trees at once, where UI Toolkit keeps one focused
        /// element per panel.
        /// </summary>
        static VisualElement focused;

        /// <summary>
        /// resolvedStyle is built from the inline style alone, so rules from style sheets never
        /// reach it, unlike UI Toolkit.
        /// </summary>
        public VisualElement() { resolved = new IResolvedStyle(inline); }

        public string name { get; set; }

        public string tooltip { get; set; } = "";

        public bool focusable { get; set; }

        public IStyle style { get { return inline; } }

        public IResolvedStyle resolvedStyle { get { return resolved; } }

        public Rect worldBound
        {
            // Taken from the inline left, top, width and height, since nothing is laid out; UI
            // Toolkit gives the laid-out box in panel space.
            get { return new Rect(IStyle.Pixels(inline.left), IStyle.Pixels(inline.top), IStyle.Pixels(inline.width), IStyle.Pixels(inline.height)); }
        }

        internal bool shown { get { return resolvedStyle.display != DisplayStyle.None && resolvedStyle.visibility != Visibility.Hidden; } }

        public virtual VisualElement contentContainer { get { return this; } }

        public VisualElement parent { get { return hierarchyParent; } }

        public Hierarchy hierarchy { get { return new Hierarchy(this); } }

        public int childCount { get { return contentContainer == this ? hierarchyChildren.Count : contentContainer.childCount; } }

        public VisualElement this[int key] { get { return contentContainer == this ? hierarchyChildren[key] : contentContainer[key]; } }

        public VisualElement ElementAt(int index) { return this[index]; }

        public IEnumerable<VisualElement> Children() { return contentContainer == this ? hierarchyChildren.ToArray() : contentContainer.Children(); }

        public void Add(VisualElement child) { Insert(childCount, child); }

        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this) hierarchy.Insert(index, element);
            else contentContainer.Insert(index, element);
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer == this) hierarchy.Remove(element);
            else contentContainer.Remove(element);
        }

        public void RemoveAt(int index) { Remove(this[index]); }

        public void Clear()
        {
            foreach (VisualElement child in Children()) Remove(child);
        }

        public void RemoveFromHierarchy()
        {
            if (hierarchyParent != null) hierarchyParent.hierarchy.Remove(this);
        }

        public void AddToClassList(string className)
        {
            if (!classes.Contains(className)) classes.Add(className);
        }

        public void RemoveFromClassList(string className) { classes.Remove(className); }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string cls) { return classes.Contains(cls); }

        /// <summary>
        /// Always true here, since nothing sets it, whereas UI Toolkit's SetEnabled(false) clears
        /// it.
        /// </summary>
        public bool enabledSelf { get; private set; } = true;

        public bool enabledInHierarchy { get { return enabledSelf && (hierarchyParent == null || hierarchyParent.enabledInHierarchy); } }

        public void Focus()
        {
            // Checks only focusable, unlike UI Toolkit, which also needs the element to be
            // enabled, shown and in a panel.
            if (focusable) SetFocus(this);
        }

        // Moves the focus: FocusOutEvent to the element that had it, then FocusInEvent to the new one.
        internal static void SetFocus(VisualElement element)
        {
            if (focused == element) return;
            VisualElement old = focused;
            focused = element;
            if (old != null) old.Send(new FocusOutEvent());
            if (element != null) element.Send(new FocusInEvent());
        }

        internal static void Reset() { focused = null; }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            if (Find(typeof(TEventType), callback, useTrickleDown) == null)
                registrations.Add(new Registration { type = typeof(TEventType), callback = callback, phase = useTrickleDown, invoke = (e, r) => callback((TEventType)e) });
        }

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            Registration found = Find(typeof(TEventType), callback, useTrickleDown);
            if (found != null) found.arg = userArgs;
            else registrations.Add(new Registration { type = typeof(TEventType), callback = callback, phase = useTrickleDown, arg = userArgs,
                invoke = (e, r) => callback((TEventType)e, (TUserArgsType)r.arg) });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            registrations.Remove(Find(typeof(TEventType), callback, useTrickleDown));
        }

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            registrations.Remove(Find(typeof(TEventType), callback, useTrickleDown));
        }

        Registration Find(Type type, Delegate callback, TrickleDown phase)
        {
            return registrations.Find(r => r.type == type && r.phase == phase && r.callback.Equals(callback));
        }

        // Trickle-down on the ancestors, both phases on the target, then bubble-up on the ancestors.
        internal void Send(EventBase evt)
        {
            evt.target = this;
            List<VisualElement> path = new List<VisualElement>();
            for (VisualElement e = hierarchyParent; e != null; e = e.hierarchyParent) path.Insert(0, e);
            foreach (VisualElement e in path)
                if (!evt.isPropagationStopped) e.Invoke(evt, TrickleDown.TrickleDown);
            if (!evt.isPropagationStopped)
            {
                Invoke(evt, TrickleDown.TrickleDown);
                Invoke(evt, TrickleDown.NoTrickleDown);
            }
            for (int i = path.Count - 1; i >= 0 && evt.bubbles; i--)
                if (!evt.isPropagationStopped) path[i].Invoke(evt, TrickleDown.NoTrickleDown);
            evt.currentTarget = null;
        }

        void Invoke(EventBase evt, TrickleDown phase)
        {
            evt.currentTarget = this;
            foreach (Registration r in registrations.ToArray())
            {
                if (r.type == evt.GetType() && r.phase == phase && registrations.Contains(r))
                    Engine.Guard(() => r.invoke(evt, r));
            }
        }

        public struct Hierarchy
        {
            readonly VisualElement owner;

            internal Hierarchy(VisualElement owner) { this.owner = owner; }

            public int childCount { get { return owner.hierarchyChildren.Count; } }

            public void Add(VisualElement child) { Insert(childCount, child); }

            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                child.RemoveFromHierarchy();
                owner.hierarchyChildren.Insert(Math.Min(index, owner.hierarchyChildren.Count), child);
                child.hierarchyParent = owner;
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.hierarchyParent != owner) throw new ArgumentException("This VisualElement is not my child");
                owner.hierarchyChildren.Remove(child);
                child.hierarchyParent = null;
            }
        }
    }
}
