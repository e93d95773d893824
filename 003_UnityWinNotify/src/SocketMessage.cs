using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Net.WebSockets;


public class SocketMessage    {
    #region METHODS
    public byte[] toByteData()    {
        // Only action is serialized; type and data are not. Encoding.Default is UTF-8 on .NET 6.
        string jsonData= JsonConvert.SerializeObject(action);
        byte[] data = Encoding.Default.GetBytes(jsonData);
        return data;
    }

    internal string getMessageId()    {
        return action.id;
    }

    /// <summary>
    /// Tells the spider to quit; UnityWinNotify hands it on to the spider's notify link.
    /// </summary>
    public static SocketMessage getCloseSpider()    {
        return getAction(CLOSE_SPIDER, new Dictionary<string, string>());
    }

    /// <summary>
    /// Asks whether the virtual sound card is the default output.
    /// </summary>
    public static SocketMessage getQueryVCardStatus()    {
        return getAction(QUERY_VCARD_STATUS, new Dictionary<string, string>());
    }

    /// <summary>
    /// Switches the default output to the virtual sound card (on) or back to the user's device.
    /// </summary>
    public static SocketMessage getSwitchAudio(bool on)    {
        return getAction(SWITCH_AUDIO, new Dictionary<string, string> {
            { "on", on.ToString() },
            { "processId", Process.GetCurrentProcess().Id.ToString() }
        });
    }

    public static SocketMessage getOpeanCamera(string screenMode)    {
        return getAction(OPEAN_CAMERA, new Dictionary<string, string> { { "screenMode", screenMode } });
    }

    public static SocketMessage getCloseCamera()    {
        return getAction(CLOSE_CAMERA, new Dictionary<string, string>());
    }

    public static SocketMessage getOpeanIatOnlineRecord(string studio_id, string token, string dialogue_arousal_word, string ws_path)    {
        return getAction(OPEAN_IAT_ONLINE_RECORD, new Dictionary<string, string> {
            { "studio_id", studio_id },
            { "token", token },
            { "dialogue_arousal_word", dialogue_arousal_word },
            { "ws_path", ws_path }
        });
    }

    public static SocketMessage getCloseIatOnlineRecord()    {
        return getAction(CLOSE_IAT_ONLINE_RECORD, new Dictionary<string, string>());
    }

    /// <summary>
    /// The answer to a request: its action and id, and "success" ("True" or "False") as data.
    /// </summary>
    internal static SocketMessage getReply(ActionEntity request, bool success)    {
        SocketMessage message = getAction(request.action, new Dictionary<string, string> { { "success", success.ToString() } });
        message.action.setID(request.id);
        return message;
    }

    private static SocketMessage getAction(string action, Dictionary<string, string> data)    {
        SocketMessage message = new SocketMessage();
        message.action = new ActionEntity();
        message.action.setAction(action);
        message.action.setData(data);
        return message;
    }
    #endregion


    #region ATTRIBUTES
    /// <summary>
    /// The actions that the studio sends to UnityWinNotify, each named once here.
    /// </summary>
    public const string CLOSE_SPIDER = "CloseSpider";
    public const string QUERY_VCARD_STATUS = "QueryVCardStatus";
    public const string SWITCH_AUDIO = "SwitchAudio";
    public const string OPEAN_CAMERA = "OpeanCamera";
    public const string CLOSE_CAMERA = "CloseCamera";
    public const string OPEAN_IAT_ONLINE_RECORD = "OpeanIatOnlineRecord";
    public const string CLOSE_IAT_ONLINE_RECORD = "CloseIatOnlineRecord";
    internal WebSocketMessageType type;
    public SocketMessage.ActionEntity action;
    internal WebSocketReceiveResult data;
    #endregion


    #region INTERNAL CLASSES
    public class ActionEntity {
        public string action;
        public string id;
        public Dictionary<string, string> data;
        private static readonly object obj = new object();
        private static long lastId;
        public ActionEntity()        {
            var time = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long msinterval = (long)time.TotalMilliseconds;
            // Defaults to Unix-epoch milliseconds, one past the last id where entities are made in
            // the same millisecond, so no two share an id. Replies are matched on this id; setID
            // overrides it.
            lock (obj)
            {
                lastId = Math.Max(lastId + 1, msinterval);
                id = lastId.ToString();
            }
        }

        internal void setAction(string action)        {
            this.action = action;
        }

        internal void setData(Dictionary<string, string> data)        {
            this.data = data;
        }

        internal void setID(string id)        {
            this.id = id;
        }
    }
    #endregion
}
