using System;

/// <summary>
/// An interaction of a viewer or the system.
/// </summary>
[Serializable]
public class InteractionData
{
    public string studio_id;
    public string interact_type;
    public string page_id;
}
