using System;

/// <summary>
/// A takeover order of the API control: studio, stream and push address.
/// </summary>
[Serializable]
public class ApiControl
{
    public int studio_id;
    public int stream;
    public string push_addr;
}
