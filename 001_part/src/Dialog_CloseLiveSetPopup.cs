using System.Collections.Generic;

/// <summary>
/// The close-live settings popup. Its settings live as long as the live: stopping the live clears
/// them.
/// </summary>
public static class Dialog_CloseLiveSetPopup
{
    public static List<string> Setting = new List<string>();
}
