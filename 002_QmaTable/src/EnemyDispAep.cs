/*
 * Loads and drives an enemy built from several motion prefabs taken from a deferred asset bundle,
 * one GameObject per motion and form. CoLoadEnemy must run first: it fills m_dictMotion with
 * inactive instances keyed by names such as "_loop" or "_attack1", adds the in, hit and destroy
 * effect objects, and collects the Animators that PlayMotion later drives together. PlayMotion
 * maps a body animation to a motion through DictAnimeToMotion, hides the loaded motions, activates
 * the one for the current form and restarts the animators. A Change motion advances m_formNo, so
 * later motions pick the next form's prefabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Anima2D;
using static UnityEngine.Object;

/// <summary>
/// エネミー表示管理AEPバージョン
/// </summary>
public class EnemyDispAep : EnemyDispBase
{
	/// <summary>
	/// Images and sprite meshes on objects with exactly one of these names keep their material in
	/// SetFlashMaterial.
	/// </summary>
	static readonly string[] NO_FLASH_OBJ_NAMES =
		new string[3] { "shadow", "shade", "smoke" };

	/// <summary> 適当な値ですー </summary>
	readonly Dictionary< EnemyBody.Anime, AnimeToMotionInfo > DictAnimeToMotion = null;

	/// <summary>
	/// Base key per motion; GetMotionName appends the form number to it for forms above 0.
	/// </summary>
	readonly Dictionary< Motion, string > MotionPrefabBaseName = null;

	/// <summary>
	/// 
	/// </summary>
	public EnemyDispAep() : base()
	{
		// Each body animation picks a motion prefab, the Animator state to play from its start,
		// and the speed given to every collected Animator. CutIn uses the loop motion at speed 0,
		// and Destroy and DestroyMulti reuse the damage prefab. An animation missing here makes
		// PlayMotion's lookup throw KeyNotFoundException.
		DictAnimeToMotion = new Dictionary<EnemyBody.Anime, AnimeToMotionInfo>()
		{
			{ EnemyBody.Anime.CutIn,		new AnimeToMotionInfo() { motion = Motion.Loop,			stateName = "PlayLoop",		speed = 0f }	},
			{ EnemyBody.Anime.In,		new AnimeToMotionInfo() { motion = Motion.Loop,			stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.InMulti,	new AnimeToMotionInfo() { motion = Motion.Loop,			stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.Loop,		new AnimeToMotionInfo() { motion = Motion.Loop,			stateName = "PlayLoop",		speed = 1f }	},
			{ EnemyBody.Anime.Attack,	new AnimeToMotionInfo() { motion = Motion.Attack,		stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.Change,	new AnimeToMotionInfo() { motion = Motion.Change,		stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.Damage,	new AnimeToMotionInfo() { motion = Motion.Damage,		stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.Destroy,	new AnimeToMotionInfo() { motion = Motion.Damage,		stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.DestroyMulti,	new AnimeToMotionInfo() { motion = Motion.Damage,		stateName = "PlayEndStop",	speed = 1f }	},
			{ EnemyBody.Anime.Escape,	new AnimeToMotionInfo() { motion = Motion.Loop,			stateName = "PlayLoop",		speed = 1f }	},
		};

		MotionPrefabBaseName = new Dictionary<Motion, string>()
		{
			{ Motion.Loop,			"_loop"				},
			{ Motion.Attack,		"_attack"			},
			{ Motion.Damage,		"_damage"			},
			{ Motion.Change,		"_change"			},
		};

		// 再生中Animator
		currentMotionAnimator = null;

		m_dictMotion = new Dictionary<string, GameObject>();
		m_allMotionAnimator = new List<Animator>();

		// Form 0 means the base prefabs, whose names carry no number suffix.
		m_formNo = 0;
	}


	/// <summary>
	/// エネミーモデルロード
	/// </summary>
	public override IEnumerator CoLoadEnemy(string _assetInfoString, Transform _parent)
	{
		// プレハブ検索用ディレクトリ
		string prefabDir = _assetInfoString;


		//abNameが"Assets/Bundle*"と頭に入っていないたぶん保下なし
		const string fileNameHead = "Assets/BundleDeferred/";
		prefabDir = fileNameHead + prefabDir;

		string abName = prefabDir;

		//後ろから2つの/を検出し、そこまでの文字列を取り出す
		{
			// LastIndexOf starting at firstLastShash matches that same slash, so the two lines
			// below leave the name of the directory just above the final segment. For example,
			// "enemy/boss01/body" gives prefabDir "Assets/BundleDeferred/enemy/boss01/body" and
			// abName "boss01".
			var firstLastShash = abName.LastIndexOf('/');
			var secondLastShash = abName.LastIndexOf('/',firstLastShash);

			abName = abName.Substring(0,secondLastShash);
			abName = abName.Substring(abName.LastIndexOf('/') +1);
		}

		// モーションアニメ装備
		using (var ab = new AbDeferredSetup())
		{
			// The bundle is read before any ContainsResource or CreateResource call below. The
			// using block disposes the setup object only after all loading, effect prefabs
			// included.
			yield return ab.CoRead(abName);

			// Instances from a previous load are destroyed and their keys cleared, so a reload
			// replaces the motions rather than adding to them.
			foreach (var prefab in m_dictMotion)
			{
				//以前のロード済みプレハブを削除
				Destroy( prefab.Value );
			}
			m_dictMotion.Clear();


			//ロードの最終段階で配置できるよう、親と子のオブジェクト階層へ配置する
			foreach (Motion motion in Enum.GetValues(typeof(Motion)))
			{
				//存在する場合に格納
				for( int no=0; ; no++ )
				{
					//モーションに格納したプレハブのキー名。元の実装と違和感なさげなので採用
					var prefabName = GetMotionName( motion, no );


					// プレハブファイル名生成
					string prefabPath = prefabDir + "/" + prefabName + ".prefab";

					//プレハブが存在しない場合抜ける
					if( AssetBundleManager.ContainsResource(abName, prefabPath) == false )
					{
						// Numbered variants are probed in order from 0, and the first missing one
						// ends that motion. If "_damage" and "_damage1" exist but "_damage2" does
						// not, the search stops there even when "_damage3" exists.
						break;
					}

					// プレハブロード
					var async = AssetBundleManager.CreateResourceAsync<GameObject>(abName, prefabPath );
					// Waits one frame at a time until the asynchronous load reports completion.
					yield return new WaitUntil(()=>async.isDone);

					//ロードまちがうとプレハブがなかったりする
					if( async == null )
					{
						break;
					}

					//プレハブを取得する
					var prefab = async.GetAsset<GameObject>();
					if (prefab == null) break;

					// モーションオブジェクト生成
					GameObject motionObj = Instantiate<GameObject>(prefab);
					motionObj.transform.SetParent(_parent, false);
					// Every motion starts inactive; PlayMotion activates only the one being
					// played.
					motionObj.SetActive(false);


					//生成したオブジェクトの「実態自体」は親オブジェクトが所有するため「キー名」だけ登録しておく
					m_dictMotion.Add(prefabName, motionObj);

				}//--- モーションのキー段終わり
			}//--- モーション種別ごと終わり



			// 登退場
			GameObject go = AssetBundleManager.CreateResource<GameObject>(abName, prefabDir + "/in.prefab");
			// The three effect prefabs are optional. Each one found is instantiated under the
			// parent and registered as the locator for its effect.
			if (go != null)
			{
				GameObject goIn = Instantiate<GameObject>(go);
				goIn.transform.SetParent(_parent.transform, false);
				SetLocator(Locator.EffectIn, goIn.transform);
			}

			// 被弾
			go = AssetBundleManager.CreateResource<GameObject>(abName, prefabDir + "/hit.prefab");
			if (go != null)
			{
				GameObject goHit = Instantiate<GameObject>(go);
				goHit.transform.SetParent(_parent.transform, false);
				SetLocator(Locator.EffectHit, goHit.transform);
			}

			// 撤退
			go = AssetBundleManager.CreateResource<GameObject>(abName, prefabDir + "/destroy.prefab");
			if (go != null)
			{
				GameObject goDestroy = Instantiate<GameObject>(go);
				goDestroy.transform.SetParent(_parent.transform, false);
				SetLocator(Locator.EffectDestroy, goDestroy.transform);
			}



			//全ボーンのアニメータを制御対象として追加する
			m_allMotionAnimator.Clear();
			// Only animators beneath direct children of the parent are collected, inactive ones
			// included, so the motion instances and effect objects added above all contribute
			// theirs.
			for( var boneIdx=0; boneIdx<_parent.childCount; boneIdx++ )
			{
				m_allMotionAnimator.AddRange( _parent.GetChild(boneIdx).GetComponentsInChildren<Animator> (true) );
			}


			//インスペクタ設定メモに書いたコンポーネントをつけておく
			var animators = _parent.GetComponentsInChildren<Animator>(true);
			// GetComponentsInChildren also returns the parent's own animator. Each animator's
			// object gets the event, common-behaviour and sound components, and AddAnimationEvents
			// later finds the event components.
			foreach (var anim in animators)
			{
				anim.gameObject.AddComponent<AnimationEvent>();
				anim.gameObject.AddComponent<AnimationEventCommonBehavior>();
				anim.gameObject.AddComponent<SoundComponent>();
			}

		}//--- using完了

		yield return null;
	}

	/// <summary>
	/// 全ボーンの再生終了判定
	/// </summary>
	public override bool IsMotionPlayEnd(bool bDestroyNow)
	{
		// With nothing playing, the motion counts as finished. When destroying immediately, only
		// an active damage motion is waited for.
		if (currentMotionAnimator == null) return true;

		//即消し系の動作時は、アニメ終了不要
		if ( (bDestroyNow) && ( false==IsPlayMotion(Motion.Damage) ) )return true;


		// 再生終了判定
		AnimatorStateInfo info = currentMotionAnimator.GetCurrentAnimatorStateInfo (0);
		// Layer 0's normalizedTime passes 1 once the state has played through, so a looping state
		// also reports finished after its first cycle.
		if (1f < info.normalizedTime) return true;

		return false;
	}

	/// <summary> エネミー非表示用に関数にした。\n イマジナリー状態：nullObjのケは呼んじゃダメ なのでネイティブな作りです </summary>
	private bool IsPlayMotion( Motion _motion )
	{
		// Checks only the current form's name, without the one-form fallback that GetMotionObject
		// uses.
		string mName = GetMotionName( _motion, m_formNo );

		//存在する場合に格納
		if( false == m_dictMotion.ContainsKey( mName )) return false;

		if( null == m_dictMotion[mName] ) return false;

		// activeInHierarchy is true only if the motion object and all its parents are active.
		return m_dictMotion[mName].activeInHierarchy;
	}

	/// <summary>
	/// フラッシュマテリアルの設定
	/// </summary>
	public override void SetFlashMaterial(Material _flashMaterial)
	{
		// 各モーションにフラッシュ用のマテリアルを追加
		foreach ( var motionField in m_dictMotion.Values )
		{
			if( null == motionField ) continue;

			// No includeInactive flag is passed, so only active images are returned and given the
			// flash material.
			Image[] ims = motionField.GetComponentsInChildren<Image>();
			for( int j = 0; j < ims.Length; j++ )
			{
				//flashしないオブジェクトのチェック
				if (0 <= System.Array.IndexOf (NO_FLASH_OBJ_NAMES, ims[j].gameObject.name))	continue;

				//マテリアルが未設定の物のみ
				if( ims[j].material.name == "Default UI Material" )
					ims[j].material = _flashMaterial;
			}

			SpriteMeshInstance[] smInstanceMesh = motionField.GetComponentsInChildren<SpriteMeshInstance>();
			for( int j = 0; j < smInstanceMesh.Length; j++ )
			{
				//flashしないオブジェクトのチェック
				if (0 <= System.Array.IndexOf (NO_FLASH_OBJ_NAMES, smInstanceMesh[j].gameObject.name))	continue;

				// Only materials still named as Unity's default sprite material or "boss_add" are
				// replaced; the mesh instance's shared material reference is swapped.
				if( smInstanceMesh[j].sharedMaterial.name.Equals("Sprites-Default") || smInstanceMesh[j].sharedMaterial.name.Equals("boss_add") )
					smInstanceMesh[j].sharedMaterial = _flashMaterial;
			}	
		}
	}


	/// <summary>
	/// モーション再生(永続しないトリガタイプ)
	/// </summary>
	public override void PlayMotion(EnemyBody.Anime _anime)
	{
		// エネミー表示非表示
		SetVisible(false);

		//プレハブ名から使用するオブジェクトを取得する
		AnimeToMotionInfo info = DictAnimeToMotion[_anime];

		bool bCurrentFormMotion;
		// bCurrentFormMotion is true whenever a motion was found, either for this form or for the
		// one before it.
		var motionObj = GetMotionObject( info.motion, m_formNo, out bCurrentFormMotion );

		//--- エネミーアニメーション開始
		if (null != motionObj )
		{
			// SetVisible(false) above hid every loaded motion, so only this one among them is
			// shown.
			motionObj.SetActive(true);

			currentMotionAnimator = motionObj.GetComponent<Animator> ();
			// Starts the mapped state on layer 0 from normalized time 0.
			currentMotionAnimator.Play (info.stateName, 0, 0);

			// Every collected animator takes the mapped speed. For any animation other than the
			// enum's default value, each one also restarts its current state from time 0, so all
			// parts stay in step.
			foreach (var anim in m_allMotionAnimator)
			{
				//全ボーンの速度を、ステート毎の設定値に変更する
				anim.speed = info.speed;

				//全ボーンが、次の動作を開始するようにする
				if (default(EnemyBody.Anime) != _anime)
				{
					AnimatorStateInfo animInfo = anim.GetCurrentAnimatorStateInfo(0); 
					anim.Play(animInfo.fullPathHash, 0, 0);
				}
			}


			//フォームが変更されていたら、次のフォーム動作モーションをロードする
			if( (Motion.Change==info.motion) && (true==bCurrentFormMotion) )
			{
				// After a Change motion the form number advances, e.g. from 0 to 1. The next Loop
				// then looks for "_loop1" and falls back to "_loop" if that key is absent.
				m_formNo ++;
			}
		}
		else
		{
			// With no matching object the current animator is cleared, so IsMotionPlayEnd then
			// reports finished and Pause does nothing.
			currentMotionAnimator = null;
		}

	}


	/// <summary>
	/// ファイル名を取得する処理
	/// </summary>
	private string GetMotionName( Motion _motion, int _no )
	{
		// Form 0 yields the bare base name and form n appends n, so Attack with 2 gives
		// "_attack2".
		string fileName = MotionPrefabBaseName[_motion];
		if( 0 == _no )
		{	// 通常
			return ( fileName  );
		}
		else
		{	// 第二形態モード
			return ( fileName + _no );
		}
	}

	/// <summary>
	/// 指定のNoが再生不可能なら、同じ条件で1つ小さい物を返す仕様となっています
	/// </summary>
	private GameObject GetMotionObject( Motion _motion, int _no, out bool _bSuccess )
	{
		_bSuccess = false;

		if( _no < 0 ) return null;

		string fileName = GetMotionName( _motion, _no );

		//存在しない場合
		if( !m_dictMotion.ContainsKey( fileName ) )
		{
			// Falls back by one form only. Asking for Damage in form 2 when only "_damage" and
			// "_damage1" are loaded returns "_damage1".
			fileName = GetMotionName( _motion, _no-1 );
			if( !m_dictMotion.ContainsKey( fileName ) )
			{
				return null;
			}
		}

		_bSuccess = true;

		//存在したら返してあげて終了
		return m_dictMotion[ fileName ];
	}


	private bool IsExistMotionObject( Motion _motion, int _no )
	{
		string fileName = GetMotionName( _motion, _no );
		return m_dictMotion.ContainsKey( fileName );
	}



	/// <summary>
	/// 表示非表示指示
	/// </summary>
	public override void SetVisible(bool _bVisible)
	{
		// 各モーションの表示・非表示を制御
		foreach (var motionField in m_dictMotion.Values)
		{
			if( null == motionField ) continue;

			motionField.SetActive(_bVisible);
		}
	}


	/// <summary>
	/// 動作を一時停止する
	/// </summary>
	public override void Pause(bool _bPause)
	{
		//アニメ速度の変更で実現する。
		//上手く動作していない場合、「全ボーン動作開始時」でアニメ速度を3秒→0秒に見せるアニメを強制再生させているルーチンを無効化してみてください

		if (currentMotionAnimator == null) return;

		// Pausing affects only the current motion's animator. Resuming sets its speed to 1,
		// whatever speed PlayMotion chose.
		if (_bPause)
		{
			currentMotionAnimator.speed = 0;
		}
		else
		{
			currentMotionAnimator.speed = 1f;
		}
	}


	/// <summary> AnimationEventをこいつらにセットします </summary>
	public override void AddAnimationEvents( AnimationEvent.EventCallback _cb )
	{
		foreach( var mField in m_dictMotion.Values )
		{
			if( null == mField ) continue;

			// Inactive objects are included, so hidden motions also receive the callback.
			AnimationEvent[] ev = mField.GetComponentsInChildren<AnimationEvent>(true);
			for( var i=0; i<ev.Length; i++ )
			{
				ev[i].AddEventCallback(_cb);
			}
		}
	}



	#region 構造体＆列挙子

	public enum Motion {
		Loop,
		Attack,
		Damage,
		Change
	};


	struct AnimeToMotionInfo {
		public Motion motion;
		public string stateName;	//値 = Play関数第一引数 を当てます
		public float speed;
	};

	#endregion

	/// <summary> 現在表示中のモーションBに紐づくAnimatorコンポーネント </summary>
	Animator currentMotionAnimator;
	/// <summary> 同時再生Animator </summary>
	List<Animator> m_allMotionAnimator;


	/// <summary>
	/// モーションボーンメンバ
	/// </summary>
	Dictionary< string, GameObject > m_dictMotion;
	int m_formNo;	//第二形態以降はおまけなので、再生中フォームが把握できていれば事が足りる
}
