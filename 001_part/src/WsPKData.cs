using System;

/// <summary>
/// A viewer's PK answer: side ("a" is left), avatar and name.
/// </summary>
[Serializable]
public class WsPKData
{
    public string options;
    public string headimg;
    public string nickname;
}
