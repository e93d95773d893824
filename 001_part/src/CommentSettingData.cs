using System;

/// <summary>
/// The comment settings of a live studio: interaction on ("1") or off, the proxy the comment
/// crawler goes through, and the interaction types that are enabled ("40", "45").
/// </summary>
[Serializable]
public class CommentSettingData
{
    public string is_interact;
    public string proxy_url;
    public string[] interact_type;
}
