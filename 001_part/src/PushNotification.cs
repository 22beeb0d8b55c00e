/*
 * Forwards push-notification calls from Unity to static methods of a Java plugin class. These
 * cover debug mode, a callback target, and scheduling or cancelling local notifications by id.
 * Every method opens a fresh Java class handle and releases it with using, so no Java reference
 * outlives the call.
 */
using UnityEngine;

public class PushNotification
{
    private const string pluginName = "com.garvetra.gcm.Plugin"; 
    
     public PushNotification()
     {   
    
    }

	/// <summary>
	/// instance.
	/// </summary>
	private static PushNotification instance=null;

	/// <summary>
	/// Instance
	/// </summary>
	public static PushNotification Instance
	{
		get
		{
			if  (instance == null) {
				instance = new PushNotification();
			}

			return instance;
		}
	}

	/// <param name="mode">If set to <c>true</c> mode.</param>
	public void SetDebugMode(bool mode)
	{
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
        {
		    cls.CallStatic("SetDebugMode", mode);
        }
	}

    public delegate void PushNotificationCallBack(string _message);

	/// <param name="_callback">callback.</param>
	public void SetCallBack(string _gameObjectName, PushNotificationCallBack _callback)
	{
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
        {
		    // Only two strings cross to Java: the GameObject name and the delegate's method name.
		    // The delegate object itself is neither stored nor passed.
		    cls.CallStatic("SetCallbackFunction",_gameObjectName, _callback.Method.Name );
		}
		
	}

	public void DeleteCallBack()
	{
		
	}

	
	/// <summary>
	/// error.
	/// </summary>
	public string error
	{
		get{return string.Empty;}
	}

	
	public void LocalPushRegist(int _id,int _sec, string _ticker, string _title, string _message){
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
        {
            // The _id passed here is the same key that LocalPushRemove later takes to cancel this
            // notification.
            cls.CallStatic("LocalPushRegist",_id, _sec, _ticker, _title,_message);
		}
	}
	
	public void LocalPushRemove(int _id){
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
        {
            cls.CallStatic("LocalPushRemove",_id);
		}
	}
	
	public void LocalPushRemoveAll(){
        using (AndroidJavaClass cls = new AndroidJavaClass(pluginName))
        {
            cls.CallStatic("LocalPushRemoveAll");
		}
	}
}
