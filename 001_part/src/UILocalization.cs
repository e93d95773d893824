using UnityEngine.UIElements;

/// <summary>
/// Texts are keyed by the app's own Chinese wording, which is also the text shown.
/// </summary>
public static class UILocalization
{
    public static string Language = "zh";

    /// <summary>
    /// Null stays null, so a dialog can tell a missing button text.
    /// </summary>
    public static string GetLocalText(string key)
    {
        return key;
    }

    /// <summary>
    /// Translates again every label of the subtree.
    /// </summary>
    public static void RefreshText(VisualElement root, string language = null)
    {
        root.Query<Label>().ForEach(label => label.text = GetLocalText(label.text));
    }

    /// <summary>
    /// Images carry no text of the app's language, so nothing changes.
    /// </summary>
    public static void RefreshImage(VisualElement root)
    {
    }
}
