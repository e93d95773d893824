using System;

/// <summary>
/// The resources a cloud machine must load.
/// </summary>
[Serializable]
public class AssetLoaderData
{
    public AssetLoaderItem[] list;
}
