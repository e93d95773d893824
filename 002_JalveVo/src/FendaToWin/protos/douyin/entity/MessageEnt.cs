/*
 * NickName and Content change only through setInfo, which the subclasses call, and type is fixed
 * at construction. toFormatDictionary writes all three as strings. For example, type 3, nickname
 * "a" and content "hi" give type "3", nickname "a" and content "hi". toString builds a log line
 * headed by the concrete class name.
 */
using System.Collections.Generic;

namespace FendaToWin.protos.douyin.entity
{
    /// <summary>
    /// 爬虫消息的公共部分：平台类型(Live 的编号)、昵称、内容。toFormatDictionary 给出 interact.spider 的数据。
    /// </summary>
    public abstract class MessageEnt
    {
        private int type;

        /// <summary>
        /// Both properties start as empty strings until setInfo runs.
        /// </summary>
        public string NickName { get; private set; } = "";

        public string Content { get; private set; } = "";

        protected MessageEnt(int type)
        {
            this.type = type;
        }

        protected void setInfo(string nickName, string content)
        {
            NickName = nickName;
            Content = content;
        }

        /// <summary>
        /// 每次都是新的字典：SocketMessage.getSubtitle 会往里面加 studio_id、token、version、timesTamp。
        /// </summary>
        public Dictionary<string, object> toFormatDictionary()
        {
            return new Dictionary<string, object>()
            {
                { "type", type.ToString() },
                { "nickname", NickName },
                { "content", Content }
            };
        }

        public string toString()
        {
            return GetType().Name + " type:" + type + " nickname:" + NickName + " content:" + Content;
        }
    }
}
