// Part of the stand-in of the Unity engine (stubs/Unity): the pointer-click handler of scene objects, called by
// StandInPlayer's `click` line when no UI element of that name is displayed.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) { }

        public InputButton button { get; set; }
    }
}
