using System;

/// <summary>
/// A preset text style.
/// </summary>
[Serializable]
public class TextPresetStyleData
{
}
