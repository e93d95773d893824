/*
 * Pairs a SocketMessage with an optional reply callback, a timeout that defaults to 10000 and a
 * creation time, and reads the request id and action from the message's ActionEntity.
 */
using System;
using System.Collections.Generic;

namespace FendaTo.Spider.netHub
{
    internal class SendBuffer
    {
        public SocketMessage message;
        public Action<Dictionary<string, string>>? response;
        public long timeout = DEFAULT_TIMEOUT;
        /// <summary>
        /// Milliseconds since the Unix epoch, taken when the buffer is created.
        /// </summary>
        public long sendTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        public bool isInterval;

        private static long DEFAULT_TIMEOUT = 10000;

        public string getRequestId()
        {
            return this.message.getMessageId();
        }

        public string getAction()
        {
            return this.message.getMessageAction();
        }
    }
}
