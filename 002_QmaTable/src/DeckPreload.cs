/*
 * Keeps the current deck's characters preloaded: one animator override load request per character,
 * plus voices for the current mode. Entries are keyed by character id. Start creates the cache and
 * hooks scene unloading. After each scene unload, cached characters missing from the deck are
 * released and deck characters not yet cached are loaded. SetMode swaps the voice set of cached
 * characters and then runs the same sync. Start must have run before SetMode, since the cache
 * dictionary is created there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using QmaEnums;

	/// <summary>
	/// 先読みマネージャ
	/// </summary>
	public class DeckPreload : MonoBehaviour 
	{

		/// <summary>
		/// モード
		/// </summary>
		public enum Mode
		{
			None	= 0,
			Menu	,
			Battle	,
		}

		/// <summary>
		/// キャラクターごとのリソース管理クラス
		/// </summary>
		private class CharaResource
		{
			public AbAsyncLoadRequest	req;
		}

		/// <summary>
		/// キャラクターごとのキャッシュ情報
		/// </summary>
		private class CharaCache
		{
			public QmaEnums.CharaId		idChara;

			/// <summary>
			/// The list holds each character's load requests. Removing a character's cache entry
			/// drops this list.
			/// </summary>
			private List<CharaResource>	m_ResourceList = new List<CharaResource>();


			/// <summary>
			/// リソースを追加
			/// </summary>
			/// <param name="path">パス</param>
			public void AddResource( string path )
			{
				CharaResource resource = new CharaResource();
				resource.req = AbUtil.CreateResourceDefaultAsync<RuntimeAnimatorController>( path );

				m_ResourceList.Add( resource );
			}
		}
	
		private static string TAG = "DeckPreload";
	
		/// <summary>
		/// プロパティ
		/// </summary>
		public static DeckPreload 		instance			{ get { return s_Instance; } }

		/// <summary>
		/// Set in OnEnable and cleared in OnDisable, so it is null while the component is disabled.
		/// </summary>
		private static DeckPreload		s_Instance;

		// 先読みキャラのキャッシュ
		private Dictionary<QmaEnums.CharaId,CharaCache>	m_Cache;

		/// <summary>
		/// Current mode. None stops deck syncing after scene unloads.
		/// </summary>
		private Mode					m_Mode;

		// Use this for initialization
		void Start () 
		{
			m_Cache = new Dictionary<CharaId, CharaCache> ();

			UnityEngine.SceneManagement.SceneManager.sceneUnloaded += SceneUnloadedCallback;
		}

		void OnEnable()
		{
			s_Instance = this;
		}

		void OnDisable()
		{
			s_Instance = null;
		}


		/// <summary>
		/// 指定したキャラクターのキャッシュを開放する
		/// </summary>
		/// <param name="id">キャラクターID</param>
		private void Unload( CharaId id )
		{
			if ( m_Cache.ContainsKey( id ) )
			{
				m_Cache.Remove( id );

				// Removing an entry releases the voices loaded for the current mode.
				if ( m_Mode == Mode.Menu )
				{
					CharaVoiceController.GetInstance().UnLoad( id, CharaVoiceController.LoadType.Menu );
				}
				else if ( m_Mode == Mode.Battle )
				{
					CharaVoiceController.GetInstance().UnLoad( id, CharaVoiceController.LoadType.Battle );
				}
			}
		}

		/// <summary>
		/// 指定したキャラクターのキャッシュを開放する
		/// </summary>
		/// <param name="id">キャラクターID</param>
		private void UnloadMode( CharaId id, Mode mode )
		{
			// Unlike Unload, the cache entry is kept. Any mode other than Menu, None included,
			// releases Battle voices.
			if ( m_Cache.ContainsKey( id ) )
			{
				if ( mode == Mode.Menu )
				{
					CharaVoiceController.GetInstance().UnLoad( id, CharaVoiceController.LoadType.Menu );
				}
				else
				{
					CharaVoiceController.GetInstance().UnLoad( id, CharaVoiceController.LoadType.Battle );
				}
			}
		}

		/// <summary>
		/// 指定したキャラクターのキャッシュを作成する
		/// </summary>
		/// <param name="id">キャラクターID</param>
		private void Load( CharaId id, Mode mode )
		{
			// Loading an already cached character does nothing, so repeated syncs don't duplicate
			// requests.
			if ( m_Cache.ContainsKey( id ) )
			{
				return;
			}

			CharaCache cache = new CharaCache();

			cache.idChara = id;
			// The animator path depends only on the character's gender name. In mode None only
			// this resource loads, with no voices.
			string path = "unit/motion/chara/commonOverride_" + CharaData.Get( id ).GenderIdName + ".overrideController";
			cache.AddResource( path );

			if ( mode == Mode.Menu )
			{
				CharaVoiceController.GetInstance().Load( id, CharaVoiceController.LoadType.Menu );
			}
			else if ( mode == Mode.Battle )
			{
				CharaVoiceController.GetInstance().Load( id, CharaVoiceController.LoadType.Battle );
			}

			m_Cache.Add( id, cache );
		}

		/// <summary>
		/// 指定したキャラクターのキャッシュを作成する
		/// </summary>
		/// <param name="id">キャラクターID</param>
		private void LoadMode( CharaId id, Mode mode )
		{
			// Only characters already in the cache get voices loaded. Uncached ids are ignored.
			if ( m_Cache.ContainsKey( id ) )
			{
				CharaCache cache = m_Cache[ id ];
				if ( mode == Mode.Menu )
				{
					CharaVoiceController.GetInstance().Load( id, CharaVoiceController.LoadType.Menu );
				}
				else if ( mode == Mode.Battle )
				{
					CharaVoiceController.GetInstance().Load( id, CharaVoiceController.LoadType.Battle );
				}
			}
		}

		/// <summary>
		/// シーンのアンロードコールバック
		/// </summary>
		/// <param name="scene">アンロードしたシーン情報</param>
		private void SceneUnloadedCallback(Scene scene)
		{
			SceneUnloadedCallbackMain();
		}

		private void SceneUnloadedCallbackMain()
		{
			// デッキ情報取得
			List<QmaCharacterInstanceData>	deck	= ResponseCacheBase<CharacterCache>.Instance.Deck;

			if ( deck == null )
			{
				return;
			}

			// なしの場合は動かさない
			if ( m_Mode == Mode.None )
			{
				return;
			}

			// 解放候補チェック中
			for ( int loop = 0; loop < 21; loop++ )
			{
				int index = deck.FindIndex( ( QmaCharacterInstanceData chara ) =>
				{
					return ( chara.CharaId == (QmaEnums.CharaId)loop );
				} );

				// 見つからない場合はアンロードする
				if ( index < 0 )
				{
					Unload( (QmaEnums.CharaId)loop );
				}
			}

			for ( int loop = 0; loop < deck.Count; loop++ )
			{
				// Invalid entries are skipped; every other deck slot is loaded under the current
				// mode.
				if ( deck[ loop ].CharaId == QmaEnums.CharaId.Invalid ) continue;
				Load( deck[ loop ].CharaId, m_Mode );
			}
		}

		/// <summary>
		/// モード変更
		/// </summary>
		/// <param name="modeBefore">変更前のモード</param>
		/// <param name="modeAfter">変更後のモード</param>
		private void ChangeMode( Mode modeBefore, Mode modeAfter )
		{
			// Keys are copied first because Unload removes entries from m_Cache, which would break
			// a foreach over the dictionary.
			List<CharaId> currentList = new List<CharaId>();

			foreach( KeyValuePair<CharaId,CharaCache> pair in m_Cache )
			{
				currentList.Add( pair.Key );
			}

			// モードが「なし」の場合はアンロードのみ
			if ( modeAfter == Mode.None )
			{
				// Unload uses m_Mode, which still holds the old mode here, so the old mode's
				// voices are released.
				for ( int loop = 0; loop < currentList.Count; loop++ )
				{
					Unload( currentList[ loop ] );
				}
			}
			else
			{
				for ( int loop = 0; loop < currentList.Count; loop++ )
				{
					UnloadMode( currentList[ loop ], modeBefore );
					LoadMode( currentList[ loop ], modeAfter );
				}
			}
		}

		/// <summary>
		/// 先読み対象のモードを設定する
		/// </summary>
		/// <param name="mode">モード</param>
		public void SetMode( Mode mode )
		{
			if (  m_Mode != mode )
			{
				// ChangeMode runs before m_Mode is updated so that it unloads using the previous
				// mode. The sync afterwards loads any deck characters not yet cached.
				ChangeMode( m_Mode, mode );
				m_Mode = mode;

				SceneUnloadedCallbackMain();
			}
		}
		
	}	// class DeckPreload
