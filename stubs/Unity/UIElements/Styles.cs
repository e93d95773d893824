// Part of the stand-in of the Unity engine (stubs/Unity): UI Toolkit's inline style values. There is no style
// sheet and no layout engine: an element's style is what the code or the UXML `style` attribute sets.
using System;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null }

    public enum DisplayStyle { Flex, None }

    public enum Visibility { Visible, Hidden }

    public enum LengthUnit { Pixel, Percent }

    public record struct Length(float value, LengthUnit unit = LengthUnit.Pixel)
    {
        public override string ToString() { return value + (unit == LengthUnit.Percent ? "%" : "px"); }
    }

    public record struct StyleLength(Length value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public StyleLength(float v) : this(new Length(v)) { }

        public static implicit operator StyleLength(float v) { return new StyleLength(v); }

        public static implicit operator StyleLength(Length v) { return new StyleLength(v); }

        public static implicit operator StyleLength(StyleKeyword keyword) { return new StyleLength(default, keyword); }
    }

    public record struct StyleEnum<T>(T value, StyleKeyword keyword = StyleKeyword.Undefined) where T : struct, IConvertible
    {
        public static implicit operator StyleEnum<T>(T v) { return new StyleEnum<T>(v); }

        public static implicit operator StyleEnum<T>(StyleKeyword keyword) { return new StyleEnum<T>(default, keyword); }

        public override string ToString() { return keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString(); }
    }

    public struct Background
    {
        public Texture2D texture { get; set; }

        public static Background FromTexture2D(Texture2D t) { return new Background { texture = t }; }
    }

    public record struct StyleBackground(Background value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }

        public static implicit operator StyleBackground(StyleKeyword keyword) { return new StyleBackground(default(Background), keyword); }
    }

    // An element's inline style (an interface in Unity; here the one class that holds the values). Unset values
    // have the keyword Null, as in Unity, so they compare unequal to any value.
    public sealed class IStyle
    {
        internal IStyle() { }

        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;

        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;

        public StyleLength width { get; set; } = StyleKeyword.Null;

        public StyleLength height { get; set; } = StyleKeyword.Null;

        public StyleLength top { get; set; } = StyleKeyword.Null;

        public StyleLength left { get; set; } = StyleKeyword.Null;

        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;

        internal static float Pixels(StyleLength length)
        {
            return length.keyword == StyleKeyword.Undefined && length.value.unit == LengthUnit.Pixel ? length.value.value : 0;
        }
    }

    // The style as it applies (an interface in Unity): the inline values, or their defaults when unset.
    public sealed class IResolvedStyle
    {
        readonly IStyle style;

        internal IResolvedStyle(IStyle style) { this.style = style; }

        public DisplayStyle display { get { return style.display.keyword == StyleKeyword.Undefined ? style.display.value : DisplayStyle.Flex; } }

        public Visibility visibility { get { return style.visibility.keyword == StyleKeyword.Undefined ? style.visibility.value : Visibility.Visible; } }
    }
}
