/*
 * setPayLoad parses a WebcastLikeMessage from the protobuf bytes, which throws on bytes that are
 * not one. It keeps the liker's nickname, with the count as text as content. For example, a count
 * of 12 gives the content "12".
 */
using FendaToWin.protos.douyin.entity;
using Google.Protobuf;
using TikTok;

namespace FendaTo.win.protos.douyin.entity
{
    /// <summary>
    /// 点赞：内容是点赞数
    /// </summary>
    public class LikeMessageEnt : MessageEnt
    {
        public LikeMessageEnt(int type) : base(type)
        {
        }

        public void setPayLoad(ByteString payLoad)
        {
            var like = WebcastLikeMessage.Parser.ParseFrom(payLoad);
            setInfo(like.User.Nickname, like.Count.ToString());
        }
    }
}
