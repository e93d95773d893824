using System;

/// <summary>
/// A generated lip-sync video of a scene.
/// </summary>
[Serializable]
public class LipVideoData
{
    public string page_id;
    public string final_output2;
    public ulong size;
}
