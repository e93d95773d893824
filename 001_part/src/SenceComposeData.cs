using System;

/// <summary>
/// Whether a scene's voice is composed (status "1").
/// </summary>
[Serializable]
public class SenceComposeData
{
    public string page_id;
    public string status;
}
