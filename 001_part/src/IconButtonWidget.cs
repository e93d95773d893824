using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The element of one icon button: named after the button, with its style class, an icon and a
/// text; a click runs the button's clickAction.
/// </summary>
public class IconButtonWidget
{
    public VisualElement RootView;

    public IconButtonWidget(IconButton btn)
    {
        RootView = new VisualElement();
        RootView.name = btn.name;
        RootView.AddToClassList("iconbtn");
        if (!string.IsNullOrEmpty(btn.style))
        {
            RootView.AddToClassList(btn.style);
        }

        // An empty icon path hides the icon instead of loading a missing texture.
        VisualElement icon = new VisualElement();
        icon.name = "IconButtonIcon";
        icon.AddToClassList("iconbtn-icon");
        if (!string.IsNullOrEmpty(btn.iconUri))
        {
            icon.style.backgroundImage = new StyleBackground(Resources.Load<Texture2D>(btn.iconUri));
        }
        else
        {
            icon.style.display = DisplayStyle.None;
        }
        RootView.Add(icon);

        Label text = new Label();
        text.name = "IconButtonText";
        text.AddToClassList("iconbtn-text");
        text.text = UILocalization.GetLocalText(btn.text);
        RootView.Add(text);

        if (btn.clickAction != null)
        {
            RootView.RegisterCallback<ClickEvent>(btn.clickAction);
        }
    }
}
