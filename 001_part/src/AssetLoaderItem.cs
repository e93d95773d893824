using System;

/// <summary>
/// A resource to load: url, kind (type), name and size.
/// </summary>
[Serializable]
public class AssetLoaderItem
{
    public string url;
    public int type;
    public string name;
    public ulong size;
}
