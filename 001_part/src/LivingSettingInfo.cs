using UnityEngine.UIElements;

/// <summary>
/// What the living-setting view shows and calls on create.
/// </summary>
public class LivingSettingInfo
{
    public string tipsText;
    public string type;
    public EventCallback<ClickEvent> createCallback;
}
