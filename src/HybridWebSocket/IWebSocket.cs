using UnityEngine;

namespace HybridWebSocket
{
	/// <summary>
	/// Web socket connection: Connect and Close return at once, and events report the outcome.
	/// </summary>
	public interface IWebSocket
	{
		// Fired when connection was established.
		event WebSocketOpenEventHandler OnOpen;

		// Fired when new message received.
		event WebSocketMessageEventHandler OnMessage;

		// Fired when some error occured. Can be some low-level error like failed TCP connection, or
		// internal error like DNS error.
		event WebSocketErrorEventHandler OnError;

		// Fired when connection is closed either by server or because of error.
		event WebSocketCloseEventHandler OnClose;

		// Initiates connection procedure.
		// This function return immediately, OnOpen will be called when connection is ready to send
		// data.
		void Connect();

		// Initiate connection close procedure.
		// This function return immediately, OnClose will be called when connection is actually
		// closed.
		void Close(WebSocketCloseCode code = WebSocketCloseCode.Normal, string reason = null);

		// Sends message over websocket.
		// Message arrives as byte[] on the server by convention.
		// This function should be called only when connection is in Open state, otherwise it will
		// cause error. Consequent messages are sended in the same order you call Send function.
		void Send(byte[] data);

		// Return current web socket state, such as CONNECTING, OPEN, CLOSING, CLOSED.
		WebSocketState GetState();
	}
}
