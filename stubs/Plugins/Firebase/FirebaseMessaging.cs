// Stand-in for the Firebase Cloud Messaging SDK: keeps the handlers the game adds; a token or message arrives only when a test delivers one.
using System;
using System.Collections.Generic;

namespace Firebase
{
	public class FirebaseException : Exception
	{
		public FirebaseException(string message) : base(message) { }
	}
}

namespace Firebase.Messaging
{
	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public TokenReceivedEventArgs(string token) { Token = token; }
		public string Token { get; }
	}

	public sealed class MessageReceivedEventArgs : EventArgs
	{
		public MessageReceivedEventArgs(IDictionary<string, string> data) { Data = data; }
		public IDictionary<string, string> Data { get; }
	}

	public static class FirebaseMessaging
	{
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

		public static void DeliverToken(string token) { TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token)); }

		public static void DeliverMessage(IDictionary<string, string> data) { MessageReceived?.Invoke(null, new MessageReceivedEventArgs(data)); }
	}
}
