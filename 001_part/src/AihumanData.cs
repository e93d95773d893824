using System;

/// <summary>
/// A presenter (figure).
/// </summary>
[Serializable]
public class AihumanData
{
    public string id;
    public string title;
    public int figure_type;
    public FigureSceneAction[] scene_actions;
    public string realtime;
}
