using System;

/// <summary>
/// An image to download for a unit; texture is filled after the download.
/// </summary>
[Serializable]
public class ImageData
{
    public string name;
    public string url;
    public string mat_id;
    public string studio_id;
    public UnityEngine.Texture texture;
}
