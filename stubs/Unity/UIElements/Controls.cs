// Part of the stand-in of the Unity engine (stubs/Unity): UI Toolkit's controls (Label, Button, TextField,
// Toggle, ScrollView, TemplateContainer) with their values.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Setting a field's value only stores it, unlike UI Toolkit, which sends a ChangeEvent when
    /// the value changes, and ScrollTo leaves the scroll offset as it is.
    /// </summary>
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label() { }

        public Label(string text) { this.text = text; }
    }

    public class Button : TextElement
    {
        public Button() { focusable = true; }
    }

    public class TemplateContainer : VisualElement { }

    public abstract class BaseField<TValueType> : VisualElement
    {
        TValueType fieldValue;

        public virtual TValueType value
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { fieldValue = newValue; }
    }

    public class TextField : BaseField<string>
    {
        public TextField()
        {
            focusable = true;
            SetValueWithoutNotify("");
        }

        public string text { get { return value; } set { this.value = value; } }

        public bool isReadOnly { get; set; }
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() { focusable = true; }
    }

    public enum ScrollerVisibility { Auto, Hidden }

    public class ScrollView : VisualElement
    {
        readonly VisualElement content = new VisualElement { name = "unity-content-container", internalPart = true };

        public ScrollView() { hierarchy.Add(content); }

        public override VisualElement contentContainer { get { return content; } }

        public bool showVertical { get; set; }

        public ScrollerVisibility verticalScrollerVisibility { get; set; }

        public Vector2 scrollOffset { get; set; }

        public void ScrollTo(VisualElement child) { }
    }
}
