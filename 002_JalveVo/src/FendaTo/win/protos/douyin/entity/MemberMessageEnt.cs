/*
 * Every setter stores only a nickname, with empty content, so a join always reaches
 * toFormatDictionary with the content "". setPayLoad takes the nickname from a
 * WebcastMemberMessage parsed out of the protobuf bytes.
 */
using FendaToWin.protos.douyin.entity;
using Google.Protobuf;
using TikTok;

namespace FendaTo.win.protos.douyin.entity
{
    /// <summary>
    /// 进入直播间：只有昵称
    /// </summary>
    public class MemberMessageEnt : MessageEnt
    {
        public MemberMessageEnt(int type) : base(type)
        {
        }

        public void setDatefo(string nickName)
        {
            setInfo(nickName, "");
        }

        public void setDatefoID(string nickName, string aliId)
        {
            setInfo(nickName, "");
        }

        public void setDateInfoALL(string nickName, string aliId, string country, string level)
        {
            setInfo(nickName, "");
        }

        public void setPayLoad(ByteString payLoad)
        {
            setInfo(WebcastMemberMessage.Parser.ParseFrom(payLoad).User.Nickname, "");
        }
    }
}
