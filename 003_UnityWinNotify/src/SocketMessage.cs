using Newtonsoft.Json;
using System;
using System.Collections.Generic;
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
    #endregion


    #region ATTRIBUTES
    internal WebSocketMessageType type;
    public SocketMessage.ActionEntity action;
    internal WebSocketReceiveResult data;
    #endregion


    #region INTERNAL CLASSES
    public class ActionEntity {
        public string action;
        public string id;
        public Dictionary<string, string> data;
        public ActionEntity()        {
            var time = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long msinterval = (long)time.TotalMilliseconds;
            // Defaults to Unix-epoch milliseconds, so entities made in the same millisecond share
            // an id. Replies are matched on this id; setID overrides it.
            id = msinterval.ToString();
        }

        internal void setAction(string v)        {
            action = v;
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
