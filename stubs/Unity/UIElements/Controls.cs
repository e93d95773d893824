// Part of the stand-in of the Unity engine (stubs/Unity): UI Toolkit's controls (Label, Button, TextField,
// Toggle, ScrollView, Image, TemplateContainer) with their values and change events.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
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

        public Button(Action clickEvent) : this() { clicked += clickEvent; }

        public event Action clicked;

        internal void Click() { clicked?.Invoke(); }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    public class TemplateContainer : VisualElement { }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }

        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) return false;
            element.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is VisualElement element)) return false;
            element.UnregisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType fieldValue;

        public string label { get; set; }

        // A new value sends ChangeEvent<TValueType> to the field.
        public virtual TValueType value
        {
            get { return fieldValue; }
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(fieldValue, value)) return;
                TValueType previous = fieldValue;
                fieldValue = value;
                Send(new ChangeEvent<TValueType> { previousValue = previous, newValue = value });
            }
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

    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public class ScrollView : VisualElement
    {
        readonly VisualElement content = new VisualElement { name = "unity-content-container", internalPart = true };

        public ScrollView() { hierarchy.Add(content); }

        public override VisualElement contentContainer { get { return content; } }

        public bool showVertical { get; set; }

        public bool showHorizontal { get; set; }

        public ScrollerVisibility verticalScrollerVisibility { get; set; }

        public ScrollerVisibility horizontalScrollerVisibility { get; set; }

        public Vector2 scrollOffset { get; set; }

        public void ScrollTo(VisualElement child) { }
    }
}
