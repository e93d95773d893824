using System;

/// <summary>
/// An uploaded material of a studio.
/// </summary>
[Serializable]
public class MaterialData
{
    public string id;
    public string studio_id;
    public string url;
    public string size;
}
