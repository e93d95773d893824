/*
 * setGiftInfo takes the gift text from the caller. setPayLoad parses a WebcastGiftMessage and
 * stores the sender's nickname, with the ToString text of its GiftExtra as content.
 */
using Google.Protobuf;
using TikTok;

namespace FendaToWin.protos.douyin.entity
{
    /// <summary>
    /// 礼物：内容是礼物的说明
    /// </summary>
    public class GiftMessageEnt : MessageEnt
    {
        public GiftMessageEnt(int type) : base(type)
        {
        }

        public void setGiftInfo(string nickName, string gift)
        {
            setInfo(nickName, gift);
        }

        public void setPayLoad(ByteString payLoad)
        {
            var gift = WebcastGiftMessage.Parser.ParseFrom(payLoad);
            setInfo(gift.User.Nickname, gift.GiftExtra.ToString());
        }
    }
}
