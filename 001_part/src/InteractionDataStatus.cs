using System;

/// <summary>
/// Status part of a main-socket frame.
/// </summary>
[Serializable]
public class InteractionDataStatus
{
    public string status;
    public string code;
}
