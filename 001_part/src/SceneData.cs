using System;

/// <summary>
/// One scene (page) of a studio with its script and units; texture and sort_index are kept by the client.
/// </summary>
[Serializable]
public class SceneData
{
    public string id;
    public string title;
    public string image;
    public UnityEngine.Texture2D texture;
    public string page_type;
    public int sort_index;
    public string content;
    public string page_duration;
    public string voice_type;
    public string text_type;
    public string figure_action_id;
    public string figure_hide;
    public string voice_duration;
    public string studio_id;
    public UnitData[] unit_list;
}
