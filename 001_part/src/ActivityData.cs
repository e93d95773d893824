using System;

/// <summary>
/// A live activity (a gift ranking or a PK) that a canvas unit can show.
/// </summary>
[Serializable]
public class ActivityData
{
    public string id;
    public string name;
}
