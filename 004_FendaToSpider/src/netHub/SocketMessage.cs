/*
 * Builds the messages sent over the hub sockets. Static factories fill an ActionEntity with either
 * a one-key command dictionary or a SocketData envelope. Each envelope is stamped with room id,
 * token and version read from ConnectManager.Instance, plus a millisecond timestamp. SendThread
 * sends only action.data through toByteData, while SendThreadNofity sends the whole entity through
 * toByteDataNofity. getMessageId and getMessageAction give SendBuffer the entity's id and action.
 */
using FendaTo.Spider.netHub;
using NLog;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;

namespace FendaTo.Spider.netHub
{
    public class SocketMessage
    {
        /// <summary>
        /// No factory here sets it, so it keeps the default Text and messages go out as text
        /// frames.
        /// </summary>
        internal WebSocketMessageType type;
        private Logger logger = LogManager.GetCurrentClassLogger(); 
        public ActionEntity action;
        internal WebSocketReceiveResult data;

        /// <summary>
        /// For getCmd("x") this yields the UTF-8 bytes of {"cmd":"x"}; the action name and id are
        /// not included.
        /// </summary>
        public byte[] toByteData()
        {

            // 将对象转换为字符串
            string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(this.action.data);
            byte[] byteData = Encoding.UTF8.GetBytes(jsonStr);
            return byteData;
        }


        /// <summary>
        /// Returns the same JSON text that toByteData encodes.
        /// </summary>
        public string toDataString()
        {
            string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(this.action.data);
            Encoding.UTF8.GetBytes(jsonStr);
            return jsonStr;
        }

        /// <summary>
        /// For getCmd("x") the JSON is {"action":"x","id":"&lt;ms&gt;","data":{"cmd":"x"}}, with
        /// fields in declaration order.
        /// </summary>
        public byte[] toByteDataNofity()
        {
            // 将对象转换为字符串
            string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(this.action);
            byte[] byteData = Encoding.UTF8.GetBytes(jsonStr);
            return byteData;
        }

        internal string getMessageId()
        {
            return this.action.id;
        }

        internal string getMessageAction()
        {
            return this.action.action;
        }

        /// <summary>
        /// Sets the action name to the command itself and the data to a one-key dictionary holding
        /// it.
        /// </summary>
        public static SocketMessage getCmd(string cmd)
        {
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            Dictionary<string, string> hashMap = new Dictionary<string, string>();
            hashMap.Add("cmd", cmd);
            action.setAction(cmd);
            action.setData(hashMap);
            socket.action = action;
            return socket;
        }

        /// <summary>
        /// Same shape as getCmd, but the action name is fixed to ffmpeg and the command goes only
        /// in the data.
        /// </summary>
        public static SocketMessage getFfmpgeExeCmd(string cmd)
        {
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            Dictionary<string, string> hashMap = new Dictionary<string, string>();
            hashMap.Add("cmd", cmd);
            action.setAction("ffmpeg");
            action.setData(hashMap);
            socket.action = action;
            return socket;
        }

        /**
         * 码1000表示业务正常
         */
        public static SocketMessage getCode1000Cmd()
        {
            // action.action stays null, so the SocketData carries all the content on either send
            // path; the room id goes under the key studioID.
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            SocketData data = new SocketData(new Dictionary<string, object>() {
                { "studioID", ConnectManager.Instance.roomID },
                { "token", ConnectManager.Instance.token},
                { "version",ConnectManager.Instance.version}
            })
            {
                cmd = "user.noticeMain",
            };
            action.setData(data);
            socket.action = action;
            return socket;
        }

        /// <summary>
        /// Built fresh on each call, so token, room id and timestamp are read at call time; the
        /// type entry is spider.
        /// </summary>
        public static SocketMessage getHeartBeat()
        {
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            SocketData data = new SocketData(new Dictionary<string, object>() {
                { "studio_id",ConnectManager.Instance.roomID},
                { "token",ConnectManager.Instance.token},
                { "type","spider"},
                { "version",ConnectManager.Instance.version}
            })
            {
                cmd = "user.ping",
            };
            action.setData(data);
            socket.action = action;
            return socket;
        }

        /// <summary>
        /// 爬虫与主播绑定成功
        /// </summary>
        /// <returns></returns>
        public static SocketMessage getOKCmd()
        {
            // Same envelope as the heartbeat without the type entry, under the command
            // user.spiderRelation.
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            SocketData data = new SocketData(new Dictionary<string, object>() {
                { "studio_id",ConnectManager.Instance.roomID},
                { "token",ConnectManager.Instance.token},
                { "version",ConnectManager.Instance.version}
            })
            {
                cmd = "user.spiderRelation",
            };
            action.setData(data);
            socket.action = action;
            return socket;
        }

        /// <summary>
        /// studio_id, token and version are added here, and timesTamp by SocketData, straight into
        /// the caller's dictionary, which is kept rather than copied; Dictionary.Add throws
        /// ArgumentException if any of those keys is already present, so one map cannot be passed
        /// twice.
        /// </summary>
        public static SocketMessage getNoticMain(Dictionary<string, object> hashMap)
        {
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            hashMap.Add("studio_id", ConnectManager.Instance.roomID);
            hashMap.Add("token", ConnectManager.Instance.token);
            hashMap.Add("version",ConnectManager.Instance.version);
            SocketData data = new SocketData(hashMap)
            {
                cmd = "user.noticeMain",
            };
            action.setData(data);
            socket.action = action;
            return socket;
        }

        /// <summary>
        /// Same as getNoticMain, including the mutation and duplicate-key rule, but under the
        /// command interact.spider.
        /// </summary>
        public static SocketMessage getSubtitle(Dictionary<string, object> hashMap)
        {
            SocketMessage socket = new SocketMessage() { };
            ActionEntity action = new ActionEntity();
            hashMap.Add("studio_id", ConnectManager.Instance.roomID);
            hashMap.Add("token", ConnectManager.Instance.token);
            hashMap.Add("version", ConnectManager.Instance.version);
            SocketData data = new SocketData(hashMap)
            {
                cmd = "interact.spider",
            };
            action.setData(data);
            socket.action = action;
            return socket;
        }

        /// <summary>
        /// Serialized whole by toByteDataNofity; toByteData uses only its data.
        /// </summary>
        public class ActionEntity
        {
        
            public string? action;
            public string id;
            public Object? data;
            public ActionEntity()
            {
                // The id is the creation time in Unix milliseconds, so two entities made in the
                // same millisecond share an id unless setID replaces it.
                long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                id = timestamp.ToString();
            }

            internal void setAction(string action)
            {
                this.action = action;
            }

            internal void setData(object data)
            {
                this.data = data;
            }

            internal void setID(string id)
            {
                this.id = id;

            }
        }

        /// <summary>
        /// Serialized as cmd, data and ext; ext stays an empty list, written as [], and cmd is
        /// user.noticeMain unless a factory sets another.
        /// </summary>
        private class SocketData
        {
            public string? cmd = "user.noticeMain";
            public Dictionary<string, object> data;
            public List<object> ext = new List<object>();

            public SocketData(Dictionary<string, object> hashMap)
            {
                long timestamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                // Stored as a string of Unix milliseconds under the key timesTamp.
                hashMap.Add("timesTamp", timestamp.ToString());
                this.data = hashMap;
            }
        }
    }
}
