using System;

/// <summary>
/// A virtual presenter.
/// </summary>
[Serializable]
public class VManData
{
    public string id;
}
