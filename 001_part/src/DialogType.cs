using System;

/// <summary>
/// Look of a dialog; a flag set.
/// </summary>
[Flags]
public enum DialogType
{
    WithClose = 1,
    NoHeader = 2,
}
