/*
 * Lazily created singleton that listens for Firebase Messaging token updates and sends the latest
 * device token to the server through GameRequest.Account. A send needs both a token and the
 * sendEnable flag, which can arrive in either order: whichever comes second triggers the send.
 */
using System;
using Firebase;
using Firebase.Messaging;

public class FirebaseManager
{
	private static FirebaseManager instance = null;

	public static FirebaseManager Instance
	{
		get
		{
			FirebaseManager instance = null;

			if( FirebaseManager.instance == null )
			{
				FirebaseManager.instance = new FirebaseManager();
				FirebaseManager.instance.initialize();
			}

			instance = FirebaseManager.instance;

			return instance;
		}
	}

	private bool sendEnable;

	public bool SendEnable
	{
		set
		{
			sendEnable = true;
			RegistDeviceToken();
		}
		get
		{
			return sendEnable;
		}
	}

	private string token = string.Empty;

	private FirebaseManager()
	{
	}

	// ================ ================ ================ ================ ================

	private void initialize()
	{
		try
		{
			FirebaseMessaging.TokenReceived += OnTokenReceived;
			FirebaseMessaging.MessageReceived += OnMessageReceived;
		}
		catch( FirebaseException )
		{
		}
		catch( Exception )
		{
		}
	}

	public void RegistDeviceToken()
	{
		// An empty token or a cleared flag skips the call. After sending, the flag is cleared, so
		// another send needs SendEnable to be set again.
		if( token.Length <= 0 ) return;
		if( sendEnable == false ) return;

		GameRequest.Account.RegistDeviceToken( token, null, null, null );

		sendEnable = false;
	}

	public void OnTokenReceived( object _sender,  TokenReceivedEventArgs _token )
	{
		token = _token.Token;
		RegistDeviceToken();
	}

	public void OnMessageReceived( object _sender,  MessageReceivedEventArgs _e )
	{
		// プッシュメッセージを受信は行わない

	}
}
