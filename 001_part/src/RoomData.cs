using System;

/// <summary>
/// One studio (live room or video): its settings as the server keeps them.
/// </summary>
[Serializable]
public class RoomData
{
    public string id;
    public string name;
    public int studio_type;
    public string status;
    public string interact_group_id;
    public string screen;
    public string lang;
    public string spk_id;
    public string spk_name;
    public string voice_volume;
    public string voice_speed;
    public string live_url;
    public string random_type;
    public string live_channel;
    public int copy_user_id;
    public string copy_figure_id;
    public string figure_id;
    public string copy_nickname;
    public int index;
    /// <summary>
    /// A template's preview video.
    /// </summary>
    public string video;
}
