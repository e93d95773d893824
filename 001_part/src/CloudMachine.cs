using System;

/// <summary>
/// A cloud machine: whether it is allowed and the studio it serves.
/// </summary>
[Serializable]
public class CloudMachine
{
    public int valid;
    public int studio_id;
}
