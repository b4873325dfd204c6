using AOT;

namespace HybridWebSocket
{
	// Error codes are in the range 1000-1015
	public enum WebSocketCloseCode
	{
		/// <summary>
		/// 0 means no code was set and is not a valid wire close code.
		/// </summary>
		NotSet             = 0,
		Normal             = 1000,
		Away               = 1001,
		ProtocolError      = 1002,
		UnsupportedData    = 1003,
		Undefined          = 1004,
		NoStatus           = 1005,
		Abnormal           = 1006,
		InvalidData        = 1007,
		PolicyViolation    = 1008,
		TooBig             = 1009,
		MandatoryExtension = 1010,
		ServerError        = 1011,
		/// <summary>
		/// 1015 is reported locally when the TLS handshake fails and is not sent in a close frame.
		/// </summary>
		TlsHandshakeFailure= 1015
	}

	// Connection states. If you send a message in any other state, then it will not be delivered.
	public enum WebSocketState
	{
		/// <summary>
		/// The numbers in the comments are the implicit values, starting from 0.
		/// </summary>
		Connecting, // 0
		Open,       // 1
		Closing,    // 2
		Closed,     // 3
	}

	public delegate void WebSocketOpenEventHandler();

	/// <summary>
	/// Message data arrives as raw bytes.
	/// </summary>
	public delegate void WebSocketMessageEventHandler(byte[] data);

	public delegate void WebSocketErrorEventHandler(string errorMsg);

	/// <summary>
	/// Gets the close code, whether the server or an error closed the connection.
	/// </summary>
	public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);
}
