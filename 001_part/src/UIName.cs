using UnityEngine.UIElements;

/// <summary>
/// The app UI root and its named attach layers (Root_Dialogs, BroadcastDWMRight, ...).
/// </summary>
public static class UIName
{
    public static VisualElement GetRootView()
    {
        return MBSingleton<UIManager>.Instance.RootView;
    }

    public static VisualElement GetAttchView(string name)
    {
        return GetRootView().Q<VisualElement>(name);
    }
}
