/*
 * Schedules local push notifications through PushNotification, using localized text looked up from
 * per-ID key tables built in the static constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalNotificationHelper
{
	private static Dictionary<LocalNotificationID, string> messageKey;
	private static Dictionary<LocalNotificationID, string> titleKey;

	public static void Regist( LocalNotificationID _id, int _sec )
	{
		if( QmaSettingFile.GetInstance().push_on == false )
		{
			return;
		}

		// Nothing is scheduled for an ID missing from either table, or for any call while push_on
		// is off.
		if( messageKey.ContainsKey( _id ) == false ) return;
		if( titleKey.ContainsKey( _id ) == false ) return;

		string title = Master.StringAccessor.Get( titleKey[_id] );
		string subtitle = Master.StringAccessor.Get( titleKey[_id] );
		string message = Master.StringAccessor.Get( messageKey[_id] );

		// Removing first makes a repeated Regist for the same ID replace the pending notification
		// rather than add another.
		LocalNotificationHelper.Remove( _id );
		PushNotification.Instance.LocalPushRegist( (int)_id, _sec, title, subtitle, message );
	}

	public static void Remove( LocalNotificationID _id )
	{
		PushNotification.Instance.LocalPushRemove( (int)_id );
	}

	public static void RemoveAll()
	{
		PushNotification.Instance.LocalPushRemoveAll();
	}

	static LocalNotificationHelper()
	{
		// Holds one entry, for WaitingForRecoveryHeart.
		messageKey = new Dictionary<LocalNotificationID, string>
		{
			{ LocalNotificationID.WaitingForRecoveryHeart, "LOCAL_NOTIFICATION_FULL_STAMINA" }
		};

		titleKey = new Dictionary<LocalNotificationID, string>
		{
			{ LocalNotificationID.WaitingForRecoveryHeart, "LOCAL_NOTIFICATION_FULL_STAMINA_TITLE" }
		};
	}
}
