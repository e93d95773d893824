using System;

/// <summary>
/// One voice row of a studio (script line with its voice and lip video); store_path and video_path are kept by the client.
/// </summary>
[Serializable]
public class VoiceData
{
    public string page_id;
    public string page_type;
    public string voice_type;
    public string voice_status;
    public string content;
    public float start_time;
    public float end_time;
    public string voice;
    public string voice_size;
    public string video;
    public string video_size;
    public string studio_status;
    public int index;
    public string id;
    public int seq;
    public string store_path;
    public string video_path;
}
