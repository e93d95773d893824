// Stand-in for Titanium.Web.Proxy's data event (the local HTTPS proxy, not served here): a piece
// of the bytes that went through a session.
using System;

namespace Titanium.Web.Proxy.StreamExtended.Network
{
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(byte[] buffer, int offset, int count)
        {
            Buffer = buffer;
            Offset = offset;
            Count = count;
        }

        public byte[] Buffer { get; }
        public int Offset { get; }
        public int Count { get; }
    }
}
