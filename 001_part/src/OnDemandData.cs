using System;

/// <summary>
/// The on-demand settings of a scene.
/// </summary>
[Serializable]
public class OnDemandData
{
    public string oncmd;
    public string oncmd_minute;
    public string oncmd_time;
    public string keyword;
    public string title;
    public string studio_id;
    public string page_id;
}
