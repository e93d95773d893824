using System;

/// <summary>
/// The random script rules of a studio.
/// </summary>
[Serializable]
public class RandomScriptData
{
    public string status;
    public RandomScriptRulesData[] rules;
}
