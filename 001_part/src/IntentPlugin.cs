/*
 * Wraps two static methods of a Java plugin class so Unity code can read the URL the app was
 * started with and then clear it. Each call opens and disposes its own Java class handle, and the
 * class keeps no state.
 */
using UnityEngine;

public class IntentPlugin
{
    private const string pluginName = "com.garvetra.intent.Plugin";

    private static IntentPlugin _instance;
    
	public IntentPlugin()
	{
	}
	
    public static IntentPlugin Instance
	{
		get
		{
			if (_instance == null)
				_instance = new IntentPlugin();
			return _instance;
		}
	}

    // Initialize URLŽæ“¾
	public string GetInitializeUrl()
	{
		string url = string.Empty;
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
		    if (cls != null) {
		        url = cls.CallStatic<string>("GetInitializeUrl");
			}
		}
        return url;
	}

    // Initialize URLˆµ‚¢Œã‚É‚·‚éŽæ‚èœ‚«
	public void ClearInitializeUrl()
	{
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
		{
		    if (cls != null) {
		        cls.CallStatic("ClearInitializeUrl");
			}
		}
	}
}
