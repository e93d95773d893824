// Part of the stand-in of the Unity engine (stubs/Unity): UI Toolkit's events. They are sent as Unity does:
// trickle-down callbacks from the root to the target, the target's own callbacks, then bubble-up to the root
// (mouse enter and leave do not bubble).
namespace UnityEngine.UIElements
{
    public interface IEventHandler { }

    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public abstract class EventBase
    {
        public IEventHandler target { get; set; }

        public IEventHandler currentTarget { get; internal set; }

        public bool isPropagationStopped { get; private set; }

        internal virtual bool bubbles { get { return true; } }

        public void StopPropagation() { isPropagationStopped = true; }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new() { }

    public sealed class ClickEvent : EventBase<ClickEvent> { }

    public sealed class PointerDownEvent : EventBase<PointerDownEvent>
    {
        public int button { get; internal set; }
    }

    public sealed class PointerUpEvent : EventBase<PointerUpEvent>
    {
        public int button { get; internal set; }
    }

    public sealed class MouseEnterEvent : EventBase<MouseEnterEvent>
    {
        internal override bool bubbles { get { return false; } }
    }

    public sealed class MouseLeaveEvent : EventBase<MouseLeaveEvent>
    {
        internal override bool bubbles { get { return false; } }
    }

    public sealed class WheelEvent : EventBase<WheelEvent>
    {
        public Vector3 delta { get; internal set; }
    }

    public sealed class FocusInEvent : EventBase<FocusInEvent> { }

    public sealed class FocusOutEvent : EventBase<FocusOutEvent> { }

    public sealed class KeyUpEvent : EventBase<KeyUpEvent> { }
}
