/*
 * Shows one party character's name, weapon-category icon and experience gauge, and can also build
 * a 3D avatar for it. The avatar load is an iterator that Update steps once per frame until it
 * ends; at that point the avatar is moved under the "AvatarPos" child and given its "enter"
 * trigger. A button tap opens the "CharaEquip" scene only after SetEnableCallCharaDetailScene has
 * supplied a scene stack. While that scene is open, buttons of instances in the same scene are
 * disabled and avatars are hidden; on return they are re-enabled, refreshed from the character
 * cache and shown again.
 */
using UnityEngine;
using GameObjectExtensions;
using UI = UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class MyPageCharaInfo : MonoBehaviour {

	[SerializeField, ObjNullChecker.NotNull] UI.Button m_button;
	[SerializeField, ObjNullChecker.NotNull] TextMeshProUGUI	m_textName;
	[SerializeField, ObjNullChecker.NotNull] UI.Image			m_imageElement;
	[SerializeField, ObjNullChecker.NotNull] QMAGaugeExp		m_expGauge;

	QmaCharacterInstanceData m_charaData = new QmaCharacterInstanceData();

	GameObject					m_avatarRoot;
	/// <summary>
	/// Holds the pending load iterator that Update steps by hand instead of through StartCoroutine.
	/// It is null when no load is pending.
	/// </summary>
	System.Collections.IEnumerator	m_coAvatarLoad;
	Transform					m_avatarPos;
	SceneStackBase				m_sceneStack;

	/// <summary>
	/// Looks up the child "AvatarPos" once and falls back to this object's own transform. The
	/// result is cached, so later changes to the hierarchy are not seen.
	/// </summary>
	private Transform avatarPos
	{
		get
		{
			if(m_avatarPos == null)
			{
				m_avatarPos	= transform.Find("AvatarPos");

				if(m_avatarPos == null)
				{
					m_avatarPos = transform;
				}
			}
			return m_avatarPos;
		}
	}

	public UI.Button CharaButton { get{ return m_button; } }

	public QmaCharacterInstanceData CharaData { get{ return m_charaData; } }

	UnityEvent m_onCharaDetailEnter = new UnityEvent();
	UnityEvent m_onCharaDetailExit = new UnityEvent();
	/// <summary>
	/// Stops Start from adding the detail handler a second time when SetButtonEvent already ran
	/// before Start.
	/// </summary>
	bool m_detailListenerAdded;

	void Start()
	{
		if( !m_detailListenerAdded )
		{
			m_button.onClick.AddListener(CallCharaDetal);
			m_detailListenerAdded = true;
		}
	}

	public void Update()
	{
		if( m_coAvatarLoad != null )
		{
			// MoveNext returns false once UoadCheck has reparented the avatar. Clearing the field
			// stops any further stepping.
			if( !m_coAvatarLoad.MoveNext())
			{
				m_coAvatarLoad = null;
			}
		}
	}

	/// <summary>
	/// Unity calls Reset in the editor to fill the serialized references. The icon and the label
	/// are found by the child names "element" and "name".
	/// </summary>
	void Reset()
	{
		m_button		= GetComponentInChildren<UI.Button>();
		m_imageElement	= gameObject.FindChildWithComponent<UI.Image>("element");
		m_expGauge		= GetComponentInChildren<QMAGaugeExp>();
		m_textName		= gameObject.FindChildWithComponent<TextMeshProUGUI>("name");
	}

	/// <summary>
	/// 編成キャラ情報を設定
	/// </summary>
	/// <param name="_data"></param>
	public void SetCharaData(QmaCharacterInstanceData _data)
	{
		m_charaData = _data;
		m_textName.text = _data.MasterDetail.name;

		var weapon	= Master.WeaponAccessor.Find( _data.EquipSet.EquipWeaponId );

		// The icon comes from the equipped weapon's equip_category, not from the character itself.
		m_imageElement.sprite	= IconUtility.equipType.GetSpriteFromId( IconUtility.IconSize.Medium, weapon.equip_category );

		m_expGauge.SetExpKind(QMAGaugeExp.ExpKind.Character);
		m_expGauge.SetExp(_data.Exp);
	}

	public void UpdateData()
	{
		// Takes fresh data from the cache by the current CharaId. The avatar is rebuilt only if
		// one had been created before.
		QmaCharacterInstanceData data = ResponseCacheBase<CharacterCache>.Instance.Find(m_charaData.CharaId);
		SetCharaData(data);
		if (m_avatarRoot != null )
		{
			CreateAvatar( m_charaData);
		}
	}

	public void AddOnCharaDetailEnterEvent(UnityEngine.Events.UnityAction _action)
	{
		m_onCharaDetailEnter.AddListener(_action);
	}

	/// <summary>
	/// キャラ詳細に入った際のイベントをクリア
	/// </summary>
	public void ClearOnCharaDetailEnterEvent()
	{
		m_onCharaDetailEnter.RemoveAllListeners();
	}

	public void AddOnCharaDetailExitEvent(UnityEngine.Events.UnityAction _action)
	{
		m_onCharaDetailExit.AddListener(_action);
	}

	/// <summary>
	/// キャラ詳細から戻る際時のの処理を削除
	/// </summary>
	public void ClearOnCharaDetailExit()
	{
		m_onCharaDetailExit.RemoveAllListeners();
	}

	/// <summary>
	/// ボタン押下時のイベント設定
	/// </summary>
	/// <param name="_action"></param>
	public void SetButtonEvent(UnityEngine.Events.UnityAction _action)
	{
		// Removes every earlier listener, including previous actions. The detail handler is added
		// first, so it runs before _action on each click.
		m_button.onClick.RemoveAllListeners();
		m_button.onClick.AddListener(CallCharaDetal);
		m_detailListenerAdded = true;
		m_button.onClick.AddListener(_action);
	}

	/// <summary>
	/// ボタンの操作の可否を設定
	/// </summary>
	/// <param name="_interactable">ture:操作可能</param>
	public void SetButtonInteractable(bool _interactable)
	{
		m_button.interactable = _interactable;
	}

	/// <summary>
	/// キャラ詳細のシーン遷移を有効にする
	/// </summary>
	public void SetEnableCallCharaDetailScene( SceneStackBase _sceneStack)
	{
		m_sceneStack = _sceneStack;
	}

	/// <summary>
	/// Does nothing until a scene stack is set.
	/// </summary>
	void CallCharaDetal()
	{
		if( m_sceneStack != null )
		{

			// キャラ詳細を開いた際の設定
			m_onCharaDetailEnter.Invoke();

			// 自分と同じシーンにいる MyPageCharaInfo すべてのボタンを操作不可にする
			AllSelfComponentProc( ( MyPageCharaInfo _charaInfo) =>
				{
					_charaInfo.SetButtonInteractable(false);
				});

			// アバターの表示状態を取っておく
			bool	bCharaVisible = GetAvatarVisible();
			// 自分のアバターを隠す
			AllSelfComponentSetAvatarVisible(false);

			System.Collections.Hashtable	args = new System.Collections.Hashtable();
			// These arguments reach the CharaEquip scene: the character id and a party flag of
			// true.
			args["chara"] = m_charaData.CharaId;
			args["party"] = true;

			StartCoroutine( m_sceneStack.co_scene_stack(
				"CharaEquip",
				args,
				( SceneFlowBase.UserData _userData ) =>
				{
					// 自分と同じシーンにいる MyPageCharaInfo すべてのボタンを操作可にする
					AllSelfComponentProc( ( MyPageCharaInfo _charaInfo ) =>
					{
						_charaInfo.SetButtonInteractable(true);
						// キャラ情報更新
						_charaInfo.UpdateData();
					});

					// キャラ詳細から戻る場合時の設定
					m_onCharaDetailExit.Invoke();

					AllSelfComponentSetAvatarVisible(bCharaVisible);
				}
			));
		}
	}

	public void CreateAvatar( QmaCharacterInstanceData _characterInstance )
	{
		// Any previous avatar is destroyed first. The new root sits under this transform until
		// UoadCheck moves it to avatarPos.
		DestroyAvatar();

		m_avatarRoot	= new GameObject("AvatarRoot");
		m_avatarRoot.transform.SetParent(base.transform,false);

		QmaAvatarGameUnit	avatarGameUnit = m_avatarRoot.AddComponent<QmaAvatarGameUnit>();
		QmaAvatarUnit.AsyncParameter loadParam = avatarGameUnit.LoadWithGameSettingAsync(_characterInstance.CharaId, _characterInstance.EquipSet, false, global::CharaVoiceController.LoadType.Menu);
				
		m_coAvatarLoad = UoadCheck( m_avatarRoot, loadParam);
	}

	public void DestroyAvatar()
	{
		if( m_avatarRoot != null )
		{
			Object.DestroyObject(m_avatarRoot);
		}
	}

	public void SetAvatarVisibie( bool _visible )
	{
		if( m_avatarRoot != null )
		{
			m_avatarRoot.SetActive( _visible );
		}
	}

	bool GetAvatarVisible()
	{
		if( m_avatarRoot == null )
		{
			return false;
		}
		return m_avatarRoot.activeSelf;
	}

	private System.Collections.IEnumerator UoadCheck( GameObject _avatarRoot, QmaAvatarUnit.AsyncParameter _paramter )
	{
		// Waits while the state is at or below DispOk; any later state, success or not, continues
		// with the reparenting.
		while( _paramter.state <= QmaAvatarUnit.AsyncState.DispOk )
		{
			yield return null;
		}

		// Passing false keeps local values under the new parent. Copying the parent's layer puts
		// the avatar on the same layer as AvatarPos.
		_avatarRoot.transform.SetParent( avatarPos, false );
		_avatarRoot.SetLayerRecursively( avatarPos.gameObject.layer);

		_avatarRoot.GetComponent<QmaAvatarGameUnit>().SetAnimationTrigger("enter");
	}

	/// <summary>
	/// Uses every MyPageCharaInfo that FindObjectsOfType returns, across all loaded scenes.
	/// AllSelfComponentProc, by contrast, filters by scene name.
	/// </summary>
	public static void AllSelfComponentSetAvatarVisible( bool _visible )
	{
		var array	= FindObjectsOfType<MyPageCharaInfo>();
		for( int i = 0 ; i < array.Length ; ++i )
		{
			array[i].SetAvatarVisibie(_visible);
		}
	}

	void AllSelfComponentProc( UnityEngine.Events.UnityAction<MyPageCharaInfo> _proc )
	{
		// Limits the action to instances whose scene name matches this one. Instances in other
		// loaded scenes are left as they are.
		string	levelName = gameObject.scene.name;
		var array	= FindObjectsOfType<MyPageCharaInfo>();

		for( int i = 0 ; i < array.Length ; ++i )
		{
			if( array[i].gameObject.scene.name == levelName )
			{
				_proc.Invoke( array[i] );
			}
		}
	}
}
