using System;

/// <summary>
/// Temporary credentials of the object storage.
/// </summary>
[Serializable]
public class OssSTSToken
{
    public string RegionId;
    public string bucket;
    public string AccessKeyId;
    public string AccessKeySecret;
    public string SecurityToken;
}
