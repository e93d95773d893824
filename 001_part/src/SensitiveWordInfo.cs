using UnityEngine.UIElements;

/// <summary>
/// What the sensitive-word view shows and calls on confirm.
/// </summary>
public class SensitiveWordInfo
{
    public string senstiveWord;
    public EventCallback<ClickEvent> confirmCallback;
}
