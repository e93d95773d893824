/*
 * Event arguments for a socket close. They hold the raw close code, the reason text and whether
 * the close was clean, and StatusCode maps the raw code onto CloseStatusCode.
 */
using System;

namespace FendaTo.Spider.netHub
{
    internal class CloseEventArgs : EventArgs
    {
        public ushort Code { get; private set; }

        public string Reason { get; private set; }

        public bool WasClean { get; internal set; }

        /// <summary>
        /// A code with no matching CloseStatusCode member comes back as Unknown rather than as an
        /// unnamed enum value.
        /// </summary>
        public CloseStatusCode StatusCode
        {
            get
            {
                if (Enum.IsDefined(typeof(CloseStatusCode), Code))
                {
                    return (CloseStatusCode)Code;
                }

                return CloseStatusCode.Unknown;
            }
        }

        /// <summary>
        /// Leaves Code at 0 and Reason null.
        /// </summary>
        internal CloseEventArgs()
        {
        }

        internal CloseEventArgs(ushort code)
            : this(code, null)
        {
        }

        internal CloseEventArgs(CloseStatusCode code)
            : this((ushort)code, null)
        {
        }

        internal CloseEventArgs(CloseStatusCode code, string reason)
            : this((ushort)code, reason)
        {
        }

        internal CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }
    }
}
