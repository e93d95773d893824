/*
 * A comment is set either from the caller's nickname and text or by parsing a WebcastChatMessage
 * from protobuf bytes. In the parsed case, its user's nickname and its comment field become
 * NickName and Content.
 */
using Google.Protobuf;
using TikTok;

namespace FendaToWin.protos.douyin.entity
{
    /// <summary>
    /// 弹幕
    /// </summary>
    public class ChatMessageEnt : MessageEnt
    {
        public ChatMessageEnt(int type) : base(type)
        {
        }

        public void setDatefo(string nickName, string content, string avatar = null, bool isAnchor = false)
        {
            setInfo(nickName, content);
        }

        public void setChatInfo(string nickName, string content, bool isSelf, string aliId = null, string country = null, string level = null)
        {
            setInfo(nickName, content);
        }

        public void setPayLoad(ByteString payLoad)
        {
            var chat = WebcastChatMessage.Parser.ParseFrom(payLoad);
            setInfo(chat.User.Nickname, chat.Comment);
        }
    }
}
