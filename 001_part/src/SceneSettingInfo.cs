using UnityEngine.UIElements;

/// <summary>
/// What the scene-setting view edits: the scene and its row.
/// </summary>
public class SceneSettingInfo
{
    public SceneData data;
    public VisualElement sceneElement;
}
