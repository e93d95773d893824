/*
 *  https://tools.ietf.org/html/rfc6455#section-7.4
 */

namespace FendaTo.Spider.netHub
{
    /// <summary>
    /// WebSocket close codes from RFC 6455; the enum is ushort-backed so each value fits the
    /// two-byte status field of a close frame.
    /// </summary>
    public enum CloseStatusCode : ushort
    {
        /***
        The meanings of these values are described in Section 7.4.1.
        Values 1000-2999 are reserved for definition by this protocol,
        while values 3000-3999 and 4000-4999 are reserved for use by
        libraries, frameworks, and applications with the 3000-3999 range
        reserved for registered types via IANA and the 4000-4999 range
        reserved for public use.
        ***/

        /// <summary>
        /// Represents NO status.
        /// </summary>
        Unknown = 65534, // Reserved Application value

        /// <summary>
        /// Indicates that the purpose for which the connection was established has been fulfilled.
        /// </summary>
        Normal = 1000,

        /// <summary>
        /// Indicates that an endpoint is "going away", such as the server shutting down or a browser having navigated away from a page.
        /// </summary>
        Away = 1001,

        /// <summary>
        /// Indicates that an endpoint is terminating the connection due to a protocol error.
        /// </summary>
        ProtocolError = 1002,

        /// <summary>
        /// Indicates that an endpoint is terminating the connection because it has received a type of data it cannot accept.
        /// </summary>
        UnsupportedData = 1003,

        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 1004,

        /// <summary>
        /// Reserved value and MUST NOT be set as a status code in a Close control frame by an endpoint.
        /// It is designated for use in applications expecting a status code to indicate that no
        /// status code was actually present.
        /// </summary>
        NoStatus = 1005,

        /// <summary>
        /// Reserved value and MUST NOT be set as a status code in a Close control frame by an endpoint.
        /// It is designated for use in applications expecting a status code to indicate
        /// that the connection was closed abnormally, e.g., without sending or receiving a Close control frame.
        /// </summary>
        Abnormal = 1006,

        /// <summary>
        /// Indicates that an endpoint is terminating the connection because it has received data within a message
        /// that was not consistent with the type of the message.
        /// </summary>
        InvalidData = 1007,

        /// <summary>
        /// Represents a violation of policy.
        /// </summary>
        PolicyViolation = 1008,

        /// <summary>
        /// Indicates that an endpoint is terminating the connection because it received a message that is
        /// too big for it to process.
        /// </summary>
        TooBig = 1009,

        /// <summary>
        /// Indicates that an endpoint (client) is terminating the connection because it has expected
        /// the server to negotiate one or more extension, but the server didn't return them in the response message of the WebSocket handshake.
        /// The list of extensions which are needed SHOULD appear in the /reason/ part of the Close frame. Note that this status code is
        /// not used by the server, because it can fail the WebSocket handshake instead.
        /// </summary>
        MandatoryExtension = 1010,

        /// <summary>
        /// Indicates that a server is terminating the connection because it encountered an unexpected condition that
        /// prevented it from fulfilling the request.
        /// </summary>
        ServerError = 1011,

        /// <summary>
        /// Reserved value and MUST NOT be set as a status code in a Close control frame by an endpoint.
        /// It is designated for use in applications expecting a status code to indicate
        /// that the connection was closed due to a failure to perform a TLS handshake (e.g., the server certificate can't be verified).
        /// </summary>
        TlsHandshakeFailure = 1015
    }
}
