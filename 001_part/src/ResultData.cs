using System;

/// <summary>
/// Reply envelope of every studio API call; code 0 means success.
/// </summary>
[Serializable]
public class ResultData
{
    public int code;
    public string message;
}
