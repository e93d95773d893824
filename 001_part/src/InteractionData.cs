using System;

/// <summary>
/// An interaction of a viewer or the system. A comment carries its id, the viewer's nickname and
/// text; reply is the presenter's answer to it, empty while there is none. type is the kind of a
/// viewer's interaction the spider read: chat, gift, member (the viewer came in) or like.
/// </summary>
[Serializable]
public class InteractionData
{
    public string studio_id;
    public string interact_type;
    public string page_id;
    public string id;
    public string nickname;
    public string content;
    public string reply;
    public string type;
}
