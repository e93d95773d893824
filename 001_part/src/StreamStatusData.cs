using System;

/// <summary>
/// Status of a studio's stream ("2" means the realtime stream is lost).
/// </summary>
[Serializable]
public class StreamStatusData
{
    public string status;
}
