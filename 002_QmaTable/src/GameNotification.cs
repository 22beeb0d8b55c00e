/*
 * Queues short on-screen notification popups and spawns them one at a time from a prefab. Request
 * stores a message in a pool. Flush moves pooled entries into a queue, and this happens
 * automatically on each Request unless IsAutoFlush is turned off. Update then dequeues at most one
 * entry every ENTRY_SPAN seconds and builds its popup in makeNotification. Parse turns a server
 * refresh payload into Request calls, with localized text built from master data. The pool and the
 * queue are created in the singleton's initialize override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using static ObjNullChecker;

public class GameNotification : SingletonBehaviour<GameNotification>
{
	/// <summary>
	/// Minimum gap in seconds between two popups appearing.
	/// </summary>
	private const float ENTRY_SPAN = 0.5f;

	[Header( "GameObject" )]
	[NotNull]
	[SerializeField]
	private GameObject prefab;

	[SerializeField]
	[NotNull]
	private Animator animator;

	/// <summary>
	/// When true, each Request flushes immediately; when false, entries wait in the pool until
	/// Flush is called.
	/// </summary>
	private bool isAutoFlush = true;
	public bool IsAutoFlush
	{
		set { isAutoFlush = value; }
		get { return isAutoFlush; }
	}

	private class RequestInfo
	{
		public string Message = string.Empty;
		public bool EnableCheck = false;
		public bool EnablePresent = false;
	}

	private List<RequestInfo> pool;
	private Queue<RequestInfo> flushQueue;
	/// <summary>
	/// Countdown to the next allowed popup; it keeps decreasing while the queue is empty.
	/// </summary>
	private float remainTime = 0;

	private void Awake()
	{
	}

	protected override void initialize()
	{
		base.initialize();
		this.pool = new List<RequestInfo>();
		this.flushQueue = new Queue<RequestInfo>();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public void Request( string _message, bool _enableCheckMark = false, bool _enablePresentMark = false )
	{
		// Empty messages are dropped here, and this is how Parse silently skips entries that
		// produced no text.
		if( _message.Length <= 0 ) return;

		RequestInfo info = new RequestInfo();
		info.Message = _message;
		info.EnableCheck = _enableCheckMark;
		info.EnablePresent = _enablePresentMark;

		this.pool.Add( info );

		if( this.isAutoFlush == false ) return;

		this.Flush();
	}

	public void Flush()
	{
		for( int i = 0; i < this.pool.Count; ++i )
		{
			this.flushQueue.Enqueue( this.pool[i] );
		}
		this.pool.Clear();
	}


// サーバーからの通知用 =========================================================================

	public void Parse( object _obj )
	{
		Dictionary<string, object> dict = _obj as Dictionary<string, object>;
		if( dict == null ) return;

		if( dict.ContainsKey( "refresh" ) == true )
		{
			System.Collections.IList refresh = dict["refresh"] as System.Collections.IList;
			// シナリオ死活チェック（1度だけメッセージ表示したいからここでチェック）
			bool scenarioFlag = false;

			// Each refresh entry leads to at most one popup. Missing keys fall back to
			// DropComplete and zeros.
			for( int i = 0; i < refresh.Count; ++i )
			{
				// サーバーからのプッシュに含まれるパラメータ
				QmaEnums.NotificationType type = QmaEnums.NotificationType.DropComplete;
				uint m_param1 = 0;
				uint m_param2 = 0;
				int m_now = 0;
				int m_max = 0;

				System.Collections.Generic.Dictionary<string, object> refData = refresh[i] as System.Collections.Generic.Dictionary<string, object>;

				if( refData.ContainsKey( "type" ) == true )
				{
					// Appending an empty string turns the boxed value into a string, so Enum.Parse
					// accepts either a member name or its number.
					type = (QmaEnums.NotificationType)Enum.Parse( typeof( QmaEnums.NotificationType ), refData["type"] + "" );
				}

				if( refData.ContainsKey( "param1" ) == true )
				{
					m_param1 = UInt32.Parse( refData["param1"] + "" );
				}

				if( refData.ContainsKey( "param2" ) == true )
				{
					m_param2 = UInt32.Parse( refData["param2"] + "" );
				}

				if( refData.ContainsKey( "now" ) == true )
				{
					m_now = Int32.Parse( refData["now"] + "" );
				}

				if( refData.ContainsKey( "max" ) == true )
				{
					m_max = Int32.Parse( refData["max"] + "" );
				}


				// テキスト用
				string message = string.Empty;
				bool isComp = false;
				bool isPresent = false;

				switch( type )
				{
					// ドロップ情報
					case QmaEnums.NotificationType.DropComplete:
						uint dropId = m_param1;
						QmaEnums.DungeonDifficulty diff = (QmaEnums.DungeonDifficulty)m_param2;

						QmaTableTypes.WorldDungeonDetail dungeon = Master.WorldDungeonAccessor.FindDungeon( dropId );

						// 開催終了
						if( m_max <= m_now )
						{
							// Completion case: now reaching or passing max picks the COMP text and
							// the check mark. For example, now 10 with max 10 completes, while now
							// 3 with max 10 uses the progress text.
							message = Master.StringAccessor.GetFormat( "GAME_NOTIFICATION_DUNGEON_COMP", new object[]{dungeon.name, Master.StringAccessor.GetDifficulty( diff ), m_now, m_max} );
							isComp = true;
						}
						else
						{
							message = Master.StringAccessor.GetFormat( "GAME_NOTIFICATION_DUNGEON", new object[]{dungeon.name, Master.StringAccessor.GetDifficulty( diff ), m_now, m_max} );
						}

						break;

					// ミッション情報
					case QmaEnums.NotificationType.SpMission:
						uint mission_id = m_param1;

						QmaTableTypes.SpecialMissionDetail missionData = Master.SpecialMissionAccessor.Find( mission_id );

						message = Master.StringAccessor.GetFormat( "GAME_NOTIFICATION_MISSION", new object[]{missionData.name, m_now, m_max} );

						isComp = m_max <= m_now;

						break;

					// 複数回達成ミッション情報
					case QmaEnums.NotificationType.MultiCount:
						uint frag_id = m_param1;
						uint count = m_param2;

						QmaTableTypes.FragmentsDetail fragData = Master.FragmentsAccessor.Find( frag_id );

						// This type never sets the check mark, even when now reaches max.
						message = Master.StringAccessor.GetFormat( "GAME_NOTIFICATION_MULTICOUNT", new object[]{fragData.name, count, m_now, m_max} );

						break;

					// 報酬でキャラ入手（ガチャ、エピソード報酬、交換所報酬など）
					case QmaEnums.NotificationType.GetItem:
						uint item_type = m_param1;
						uint item_id = m_param2;

						// キャラのみを対象とする
						if( item_type == 1 )
						{
							// Only item type 1 gets a message; for any other type the message
							// stays empty and Request discards it.
							message = Master.StringAccessor.GetFormat( "GAME_NOTIFICATION_CHARA_REWARD", new object[]{item_id} );
						}
						break;

					// シナリオ報酬
					case QmaEnums.NotificationType.OpenScenario:
						// Only sets a flag, so several scenario entries in one payload still
						// produce a single scenario popup after the loop.
						scenarioFlag = true;
						break;
				}

				// シナリオフラグ以外でテキスト通知
				this.Request( message, isComp, isPresent );
			}

			// シナリオ報酬がある場合はシナリオの文言を追記
			if( scenarioFlag == true )
			{
				this.Request( Master.StringAccessor.Get( "GAME_NOTIFICATION_OPEN_SENARIO" ), false, false );
			}
		}
	}


// メインな実処理 ===============================================================================

	private void makeNotification( RequestInfo _info )
	{
		string message = _info.Message;
		bool enableCheck = _info.EnableCheck;
		bool enablePresent = _info.EnablePresent;

		// Each popup is a new prefab instance, parented under this object and renamed to the
		// prefab's name without the clone suffix.
		GameObject notification = UnityEngine.Object.Instantiate<GameObject>( this.prefab, this.gameObject.transform );
		notification.transform.name = notification.name = this.prefab.name;
		notification.SetActive( true );

		// The prefab is expected to contain children named Text, Image_check and Image_present,
		// found at any depth.
		TextMeshProUGUI text = GameObjectExtensions.Extensions.FindChildRecursively( notification, "Text" ).GetComponent<TextMeshProUGUI>();
		text.text = message;

		GameObject check = GameObjectExtensions.Extensions.FindChildRecursively( notification, "Image_check" );
		check.SetActive( enableCheck );

		GameObject present = GameObjectExtensions.Extensions.FindChildRecursively( notification, "Image_present" );
		present.SetActive( enablePresent );

		Animator anime = notification.GetComponent<Animator>();
		float destroyWaitTime = Utils.GetAnimationTime( anime, "popupMessageAll" );

		// The instance removes itself once the popupMessageAll animation time returned by Utils
		// has passed.
		UnityEngine.Object.DestroyObject( notification, destroyWaitTime );
	}


// 流動処理 ====================================================================================

	private void Update()
	{
		if( this.flushQueue == null ) return;

		this.remainTime -= Time.deltaTime;
		// The timer is decremented before the empty check, so after an idle period the next popup
		// appears on the first frame. Three requests made at once appear at roughly 0, 0.5 and 1.0
		// seconds.
		if( this.flushQueue.Count <= 0 ) return;
		if( this.remainTime > 0.0f ) return;

		{
			RequestInfo info = this.flushQueue.Dequeue();
			this.makeNotification( info );

			this.remainTime = ENTRY_SPAN;
		}
	}

}
