using System;

/// <summary>
/// A random script rule; numbers come as strings.
/// </summary>
[Serializable]
public class RandomScriptRulesData
{
    public string interact_type;
    public string trig;
    public string trig_time;
    public string frequency_every;
    public string frequency_time;
}
