using UnityEngine.UIElements;

/// <summary>
/// Base of every view made from a UXML. UIManager sets SelfView, calls Load once, then Show on each
/// opening. Events of the "UIBaseEvent" channel reach OnTriggerEvent once the view is loaded.
/// </summary>
public abstract class UIBase
{
    public VisualElement SelfView { get; set; }

    public virtual bool Load()
    {
        if (SelfView == null)
        {
            return false;
        }
        Singleton<EventManager>.Instance.Register("UIBaseEvent", OnTriggerEvent);
        return true;
    }

    public virtual void Show(object param)
    {
        SelfView.style.display = DisplayStyle.Flex;
    }

    public void Hide()
    {
        SelfView.style.display = DisplayStyle.None;
    }

    protected virtual void OnTriggerEvent(object[] param)
    {
    }
}
