using System;

/// <summary>
/// The system's default parameters.
/// </summary>
[Serializable]
public class DefaultParamsListData
{
    public string real_time_open;
}
