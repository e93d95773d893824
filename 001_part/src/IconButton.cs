using UnityEngine.UIElements;

/// <summary>
/// Describes one icon button: name and text, the icon's Resources path, the style class and the
/// click handler. A struct, so default(IconButton) can be filled field by field.
/// </summary>
public struct IconButton
{
    public string name;
    public string text;
    public string iconUri;
    public EventCallback<ClickEvent> clickAction;
    public string style;
    public string status;
}
