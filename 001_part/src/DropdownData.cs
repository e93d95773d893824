using System;

/// <summary>
/// An option of a dropdown: its text and value.
/// </summary>
[Serializable]
public class DropdownData
{
    public string title;
    public string tooltip;
}
