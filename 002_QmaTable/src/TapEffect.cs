/*
 * Shows a tap effect under a parent UI transform for each touch reported in the Began phase,
 * placed at the touch point converted to centered design units. An effect is either dequeued from
 * the pool or instantiated from the prefab, and its in-animation is triggered. A coroutine then
 * stops its particles, triggers the out-animation, and after one second deactivates it and queues
 * it back for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class TapEffect : MonoBehaviour
{
	/// <summary>削除するまでの待ち時間</summary>
	const float DESTROY_WAIT_TIME = 1f;

	/// <summary>エフェクト親オブジェクトのトランスフォーム</summary>
	[SerializeField]
	public RectTransform transParent;

	/// <summary>エフェクトプレハブ</summary>
	[SerializeField, ObjNullChecker.NotNull]
	public GameObject objPrefab;

	/// <summary>エフェクトの情報</summary>
	Hashtable effects = new Hashtable();

	/// <summary>エフェクトオブジェクトのプール</summary>
	Queue<TouchInfo> pool = new Queue<TouchInfo>();

	void Start()
	{
	}

	/// <summary>
	/// 毎フレーム呼ばれる
	/// </summary>
	void Update()
	{
		// Only the Began phase does anything; all other phases fall through without effect.
		int count = QMAInput.GetTouchCount();
		for( int i = 0; i < count; i ++ )
		{
			QMAInput.TouchInfo touchInfo = QMAInput.GetTouch( i );
			switch( touchInfo.phase )
			{
			case TouchPhase.Began:
				// エフェクトの生成
				TouchInfo info = MakeEffect( touchInfo.id, touchInfo.currentPosition );
				StartCoroutine(CoEndWait( info ));
				break;

			case TouchPhase.Stationary:
			case TouchPhase.Moved:
				break;

			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				break;
			}
		}
	}

	/// <summary>
	/// 作成
	/// </summary>
	TouchInfo MakeEffect( int id, Vector2 pos )
	{
		TouchInfo info;
		if( pool.Count == 0 ){
			// Instantiate
			info = new TouchInfo();
			// On first use the prefab is instantiated, and its child tap_particle, its particle
			// systems (inactive ones included) and that child's Animator are cached in the entry.
			info.objRoot = Instantiate( objPrefab );
			info.objRoot.transform.SetParent( transParent, false );
			info.transEff = info.objRoot.transform.Find( "tap_particle" );
			info.particles = info.objRoot.GetComponentsInChildren<ParticleSystem>( true );
			info.animator = info.transEff.gameObject.GetComponent<Animator>();
		} else {
			// Queue
			info = pool.Dequeue();
			info.objRoot.SetActive( true );
		}

		info.id = id;
		// 位置を設定
		UpdatePos( info, pos );

		// エフェクトの開始
		info.animator.SetTrigger( "ef_in" );
		return info;
	}

	/// <summary>
	/// 変換
	/// </summary>
	Vector3 MakePos( Vector2 tpos )
	{
		var keeper = AspectRatioKeeperManager.GetInfo();
		var pos = new Vector2();

		// 正規化座標
		pos.x = ( tpos.x - keeper.screenX ) / keeper.screenW;
		// The touch is normalized to the keeper area and centered, then the height spans 1920
		// units and the width 1920 times the aspect. Example: area 1000×2000 at the origin, touch
		// (750, 500): normalized (0.75, 0.25), centered (0.25, -0.25), width 960, result (240,
		// -480).
		pos.y = ( tpos.y - keeper.screenY ) / keeper.screenH;

		// UIの中心が原点になるように補正
		float px = pos.x - 0.5f;
		float py = pos.y - 0.5f;

		// ピクセルを単位に変換
		float areaAspect = keeper.screenW / keeper.screenH;
		float designWidth = 1920f * areaAspect;

		px *= designWidth;
		py *= 1920f;
		return new Vector3( px, py );
	}

	void UpdatePos( TouchInfo info, Vector2 tpos )
	{
		// エフェクトの位置を更新
		info.transEff.localPosition = MakePos( tpos );
	}

	IEnumerator CoEndWait( TouchInfo info )
	{
		// エフェクトの終了
		for(int i=0; i<info.particles.Length; i++) {
			info.particles[i].Stop( true );
		}
		info.animator.SetTrigger( "ef_out" );

		// 削除
		yield return new WaitForSeconds( DESTROY_WAIT_TIME );
		info.objRoot.SetActive( false );
		pool.Enqueue( info );
	}

	struct TouchInfo
	{
		public int id;
		public GameObject objRoot;
		public ParticleSystem[] particles;
		public Transform transEff;
		public Animator animator;
	}
}
