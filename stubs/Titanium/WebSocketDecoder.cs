// Stand-in for Titanium.Web.Proxy's websocket frame decoder (the local HTTPS proxy, not served
// here). It parses RFC 6455 frames for real: opcode, mask and the 7, 16 and 64 bit payload
// lengths. Bytes of a frame not yet complete are kept for the next call.
using System;
using System.Collections.Generic;
using System.IO;

namespace Titanium.Web.Proxy.WebSockets
{
    /// <summary>
    /// Decode puts the bytes left over from the previous call in front of the new ones, reads whole
    /// frames one after another until ReadFrame finds one incomplete, and returns them with
    /// unmasked payloads. Because the leftover bytes live in the decoder, each instance must be fed
    /// one stream's bytes, in arrival order.
    /// </summary>
    public enum WebsocketOpCode : byte
    {
        Text = 1,
        Binary = 2
    }

    public class WebSocketFrame
    {
        public WebsocketOpCode OpCode { get; internal set; }
        public ReadOnlyMemory<byte> Data { get; internal set; }
    }

    public class WebSocketDecoder
    {
        private byte[] pending = Array.Empty<byte>();

        public IEnumerable<WebSocketFrame> Decode(byte[] buffer, int offset, int count)
        {
            var bytes = new byte[pending.Length + count];
            pending.CopyTo(bytes, 0);
            Array.Copy(buffer, offset, bytes, pending.Length, count);

            var frames = new List<WebSocketFrame>();
            int position = 0;
            WebSocketFrame frame;
            while ((frame = ReadFrame(bytes, ref position)) != null)
            {
                frames.Add(frame);
            }
            pending = bytes[position..];
            return frames;
        }

        /// <summary>Reads the frame at position and moves past it; null while it is incomplete.</summary>
        private static WebSocketFrame ReadFrame(byte[] bytes, ref int position)
        {
            int index = position;
            if (bytes.Length - index < 2)
            {
                return null;
            }
            var opCode = (WebsocketOpCode)(bytes[index] & 0x0F);
            bool masked = (bytes[index + 1] & 0x80) != 0;
            long length = bytes[index + 1] & 0x7F;
            index += 2;

            int lengthBytes = length == 126 ? 2 : length == 127 ? 8 : 0;
            if (bytes.Length - index < lengthBytes)
            {
                return null;
            }
            if (lengthBytes > 0)
            {
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                {
                    length = (length << 8) | bytes[index++];
                }
            }
            if (length < 0 || length > int.MaxValue)
            {
                throw new InvalidDataException("websocket frame too long: " + length);
            }

            int maskBytes = masked ? 4 : 0;
            if (bytes.Length - index < maskBytes + length)
            {
                return null;
            }
            var data = new byte[length];
            Array.Copy(bytes, index + maskBytes, data, 0, length);
            if (masked)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] ^= bytes[index + i % 4];
                }
            }
            position = index + maskBytes + (int)length;
            return new WebSocketFrame { OpCode = opCode, Data = data };
        }
    }
}
