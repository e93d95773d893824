using System;

/// <summary>
/// The studio a cloud live machine must run.
/// </summary>
[Serializable]
public class CloudLiveStudio
{
    public int studio_id;
    public string token;
    public string push_url;
    public string server;
}
