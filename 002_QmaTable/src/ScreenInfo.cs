/*
 * Drives a full-screen fade or circle cover, an optional tips panel, popup messages and an input
 * guard filter through a static instance. The enabled instance registers itself in OnEnable, and
 * the static entry points do nothing when none is enabled. WipeIn and WipeOut set a step of In or
 * Out and run one coroutine at a time, stopping any running one; each coroutine sets the step back
 * to Idle when done, which IsWipeSync and WaitWipe poll. Showing tips starts a minimum display
 * time that the next wipe-out waits for before uncovering the screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GameObjectExtensions;

public class ScreenInfo : MonoBehaviour
{
	private static readonly Color colBlack = new Color( 0.0f, 0.0f, 0.0f, 1.0f );
	private static readonly Color colWhite = new Color( 1.0f, 1.0f, 1.0f, 1.0f );

	public enum WipePattern
	{
		Black,
		White,
	}

	public GameObject objWipe;
	public Transform objPopupMessageRoot;//ポップアップメッセージルート

	[SerializeField]
	private GameObject guardFilter = null;//回線待ちなとき等に出すフィルター
	public GameObject GuardFilter { get { return guardFilter; } }


	private GameObject[] m_aObjWaitImg;
	private int m_WaitCounter = 0;
	private int m_WaitIndex = 0;

	/// <summary>
	/// Set in OnEnable and cleared in OnDisable, so the last enabled instance wins and disabling it
	/// leaves none.
	/// </summary>
	private static ScreenInfo s_Instance = null;

	private Image m_ImgWipe;
	private Color m_ColorWipe;
	/// <summary>
	/// Seconds of fade progress from 0 to wipeTime; alpha is its ratio to wipeTime, so a fade-out
	/// resumes from wherever a fade-in stopped.
	/// </summary>
	private float m_WipeScale = 0.0f;
	public float wipeTime = 0.2f;
	[SerializeField]
	private float waitTipsTime = 2.5f;
	private enum WipeStep
	{
		Idle,
		In,
		Out,
	}

	[SerializeField]
	private WipeStep m_WipeStep = WipeStep.Idle;
	private Coroutine m_CoWipe;

	[SerializeField]
	private GameObject wipeCircle;//周囲から画面を真っ暗にするやつ用

	[SerializeField]
	private GameObject wipeTips;

	private bool circleFlg = false;//サークルワイプかどうか

	private float waitTime;
	private float waitStartTimestamp;

	private PopupMessage m_popupMessage = null;


	void OnEnable()
	{
		s_Instance = this;
	}

	void OnDisable()
	{
		s_Instance = null;
	}

	void Awake()
	{
		// Needs a child named Image under objWipe; it starts hidden and fully uncovered.
		m_ImgWipe = objWipe.transform.Find("Image").gameObject.GetComponent<Image>();
		m_ImgWipe.gameObject.SetActive( false );
		m_WipeScale = 0.0f;
		m_WipeStep = WipeStep.Idle;
	}

	void Start()
	{
		SetActiveGuardFilter( false );//初期時は非アクティブ
	}


	public static void WipeIn( WipePattern pattern = WipePattern.Black, bool bNow = false, bool bCircle = false, bool bShowTips = false, QmaEnums.TipsType _tipsType = QmaEnums.TipsType.Other )
	{
		if( s_Instance != null )
		{
			s_Instance.WipeIn2( pattern, bNow, bCircle, bShowTips, _tipsType );
		}
	}

	/// <summary>
	/// サークルワイプか
	/// </summary>
	void WipeIn2( WipePattern pattern = WipePattern.Black, bool bNow = false, bool bCircle = false, bool bShowTips = false, QmaEnums.TipsType _tipsType = QmaEnums.TipsType.Other )
	{
		// A plain fade that is already complete is ignored, leaving the step and the running
		// coroutine untouched; circle, immediate and tips requests always restart.
		if( !bCircle && !bNow && !bShowTips && (wipeTime <= m_WipeScale) )//ワイプ済みなら除外
		{
			return;
		}
		circleFlg = bCircle;//サークルかどうか

		if( m_CoWipe != null )
		{
			// Stopping the previous coroutine means an interrupted fade never sets the step back
			// to Idle; the new coroutine does that instead.
			StopCoroutine( m_CoWipe );
		}

		m_WipeStep = WipeStep.In;

		if( pattern == WipePattern.Black )
		{
			m_ColorWipe = colBlack;
		}
		else
		{
			m_ColorWipe = colWhite;
		}

		// An immediate plain wipe sets full scale at once so the fade loop runs no frames; an
		// immediate circle wipe sets nothing here, and its coroutine skips the animation.
		if( bNow )//一瞬だけの場合
		{
			//フルスクリーンワイプ
			if( !circleFlg )
			{
				m_ImgWipe.gameObject.SetActive( true );
				m_WipeScale = wipeTime;
				m_ImgWipe.color = m_ColorWipe;
			}
		}
		else
		{
			// A gradual wipe always restarts from transparent, even if a fade-in was partly done.
			m_WipeScale = 0.0f;
		}


		//---------------------------------------

		//サークルワイプ
		if( circleFlg )
		{
			var corutine = CoUpdateWipeInCircle( bNow, bShowTips, _tipsType );
			m_CoWipe = StartCoroutine( corutine );
		}
		else
		{
			var corutine = CoUpdateWipeIn( bShowTips, _tipsType );
			m_CoWipe = StartCoroutine( corutine );
		}

	}

	/// <summary>
	/// ワイプを止めたくない場合などはWipeOutを止める
	/// </summary>
	public static bool        SetWipeForceFlg
	{
		set{ if( s_Instance != null ) s_Instance.wipeForceFlg = value; }
		get{ return ( s_Instance != null ) ? s_Instance.wipeForceFlg : false; }
	}
	private bool wipeForceFlg = false;//workaround(force-wiping)

    
    
	public static void WipeOut()
	{
		if( s_Instance != null )
		{
			// While the force flag is set, WipeOut calls are dropped and the screen stays covered.
			if ( s_Instance.wipeForceFlg )return;
			s_Instance.WipeOut2();
		}
	}

	void WipeOut2()
	{
		if( m_CoWipe != null )
		{
			StopCoroutine( m_CoWipe );
		}

		m_WipeStep = WipeStep.Out;
		if( circleFlg )
		{
			m_CoWipe = StartCoroutine( CoUpdateWipeOutCircle() );
		}
		else
		{
			m_CoWipe = StartCoroutine( CoUpdateWipeOut() );
		}
	}

	public static bool IsWipeSync()
	{
		if( s_Instance != null )
		{
			return ( s_Instance.m_WipeStep == WipeStep.Idle );
		}
		// With no instance enabled there is nothing to wait for, so callers waiting on this pass
		// at once.
		return true;
	}

	public static IEnumerator WaitWipe()
	{
		yield return new WaitWhile( () => !IsWipeSync() );
	}

	/// <summary>
	/// ワイプイン
	/// </summary>
	IEnumerator CoUpdateWipeIn( bool bShowTips, QmaEnums.TipsType _tipsType )
	{
		if( !m_ImgWipe.gameObject.activeSelf )
		{
			m_ImgWipe.gameObject.SetActive( true );
		}

		// Each frame adds deltaTime and clamps; e.g. wipeTime 0.2 with 0.05-second frames gives
		// alpha 0.25, 0.5, 0.75, 1.0 over four frames.
		while( m_WipeScale < wipeTime )
		{
			m_WipeScale += Time.deltaTime;
			if( m_WipeScale > wipeTime )
			{
				m_WipeScale = wipeTime;
			}

			float a = m_WipeScale / wipeTime;
			m_ImgWipe.color = new Color( m_ColorWipe.r, m_ColorWipe.g, m_ColorWipe.b, a );

			yield return new WaitForEndOfFrame();
		}
		m_ImgWipe.color = new Color( m_ColorWipe.r, m_ColorWipe.g, m_ColorWipe.b, 1f );

		if( bShowTips )
		{
			var tipsList = GetTipsList( _tipsType );
			if( tipsList.Count>0 )
			{
				wipeTips.SetActive( true );
				m_ImgWipe.gameObject.SetActive( false );

				int rand = UnityEngine.Random.Range( 0, tipsList.Count );

				string tipsTitle = tipsList[rand].title;
				string tipsMessage = tipsList[rand].description;
				wipeTips.FindChild("Text_title").GetComponent<TMPro.TextMeshProUGUI>().text = tipsTitle;
				wipeTips.FindChild("Text_detail").GetComponent<TMPro.TextMeshProUGUI>().text = tipsMessage;
				wipeTips.FindChildRecursively("tips_image_00").GetComponent<Image>().sprite = AbUtil.CreateResourceDefault<Sprite>( tipsList[rand].image_path ); ;

				SetWaitTime( waitTipsTime );
			}
		}

		yield return new WaitForEndOfFrame();

		m_WipeStep = WipeStep.Idle;
	}

	/// <summary>
	/// Out処理
	/// </summary>
	IEnumerator CoUpdateWipeOut()
	{
		//待機時間(待機時間経過で終了)
		yield return CoWaitTimeUp();

		// Re-enables the fade image, which the tips panel may have hidden, before fading it out
		// from the current scale.
		m_ImgWipe.gameObject.SetActive( true );
		wipeTips.SetActive( false );
		wipeCircle.SetActive( false );
		wipeTips.SetActive( false );

		if( m_ImgWipe.gameObject.activeSelf )
		{
			while( m_WipeScale > 0.0f )
			{
				m_WipeScale -= Time.deltaTime;
				if( m_WipeScale < 0.0f )
				{
					m_WipeScale = 0.0f;
				}

				float a = m_WipeScale / wipeTime;
				m_ImgWipe.color = new Color( m_ColorWipe.r, m_ColorWipe.g, m_ColorWipe.b, a );

				yield return new WaitForEndOfFrame();
			}
		}
		m_ImgWipe.gameObject.SetActive( false );
		yield return new WaitForEndOfFrame();

		m_WipeStep = WipeStep.Idle;
	}



	/// <summary>
	/// ワイプイン
	/// </summary>
	IEnumerator CoUpdateWipeInCircle( bool now, bool bShowTips, QmaEnums.TipsType _tipsType )
	{
		wipeCircle.SetActive( false );
		wipeTips.SetActive( false );


		if( !now )
		{
			wipeCircle.SetActive( true );
			Animator animator = wipeCircle.GetComponent<Animator>();
			RuntimeAnimatorController ac = animator.runtimeAnimatorController;
			// The wait is the length of the clip named Wipe_circle, or zero if the controller has
			// no such clip.
			float endTime = 0;
			for( int i = 0; i < ac.animationClips.Length; i++ )
			{
				if( ac.animationClips[i].name == "Wipe_circle" )
				{
					endTime = ac.animationClips[i].length;
					break;
				}
			}

			yield return new WaitForSeconds( endTime );
		}

		if( bShowTips )
		{
			var tipsList = GetTipsList( _tipsType );
			if( tipsList.Count>0 )
			{
				wipeTips.SetActive( true );
				wipeCircle.SetActive( false );

				int rand = UnityEngine.Random.Range( 0, tipsList.Count );

				string tipsTitle = tipsList[rand].title;
				string tipsMessage = tipsList[rand].description;
				wipeTips.FindChild("Text_title").GetComponent<TMPro.TextMeshProUGUI>().text = tipsTitle;
				wipeTips.FindChild("Text_detail").GetComponent<TMPro.TextMeshProUGUI>().text = tipsMessage;
				wipeTips.FindChildRecursively("tips_image_00").GetComponent<Image>().sprite = AbUtil.CreateResourceDefault<Sprite>( tipsList[rand].image_path ); ;

				SetWaitTime( waitTipsTime );
			}
		}


		yield return new WaitForEndOfFrame();

		m_WipeStep = WipeStep.Idle;
	}

	/// <summary>
	/// マスターからTipsを取ってくる
	/// ここで指定された種類のTipsを取ってくる
	/// </summary>
	/// <param name="_tipsType"></param>
	private System.Collections.Generic.List<QmaTableTypes.TipsDetail> GetTipsList( QmaEnums.TipsType _tipsType )
	{
		var list = Master.TipsAccessor.Find(_tipsType);
		return list;
	}

	/// <summary>
	/// Out処理
	/// </summary>
	IEnumerator CoUpdateWipeOutCircle()
	{
		//待機時間(待機時間経過で終了)
		yield return CoWaitTimeUp();

		// The circle wipe-out has no fade: after the tips wait it hides every cover at once.
		wipeCircle.SetActive( false );
		wipeTips.SetActive( false );
		m_ImgWipe.gameObject.SetActive( false );
		yield return new WaitForEndOfFrame();

		m_WipeStep = WipeStep.Idle;
	}

	/// <summary>
	/// ポップアップメッセージの生成
	/// </summary>
	public static PopupMessage CreatePopupMessage()
	{
		if( s_Instance != null )
		{
			//前のメッセージが生きていたら削除
			if( s_Instance.m_popupMessage != null )
			{
				// Only one popup is tracked, so creating another destroys the previous one first.
				Object.Destroy( s_Instance.m_popupMessage.gameObject );
				s_Instance.m_popupMessage = null;
			}

			s_Instance.m_popupMessage = PopupMessage.Create( s_Instance.objPopupMessageRoot );

			//生成されたPopupMessageを返します。
			return s_Instance.m_popupMessage;
		}
		return null;
	}

	public static int CountPopupMessage()
	{
		PopupMessage[] aObj = s_Instance.objPopupMessageRoot.GetComponentsInChildren<PopupMessage>();
		return aObj.Length;
	}

	public static void SetActiveGuardFilter( bool bActive )
	{
		if( s_Instance != null )
		{
			s_Instance.GuardFilter.SetActive( bActive );
		}
	}




	private void SetWaitTime( float _waitTime )
	{
		waitTime = _waitTime;
		waitStartTimestamp = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// 待機時間が過ぎているか
	/// </summary>
	private bool IsWaitTimeUp()
	{
		float diff_time = Time.realtimeSinceStartup - waitStartTimestamp;
		// Compares unscaled real time, so the tips wait ignores Time.timeScale; waitTime is set
		// only when tips are shown, so once a tips wait has passed, later wipe-outs find it
		// already elapsed.
		return ( diff_time > waitTime );
	}

	/// <summary>
	/// 待機時間経過待ち
	/// </summary>
	/// <returns>The wait time up.</returns>
	IEnumerator CoWaitTimeUp()
	{
		// Returns in the same frame when the time is up; otherwise polls IsWaitTimeUp once per
		// frame.
		if( IsWaitTimeUp() )//まだ時間が経過している場合はスルー
		{
			yield break;
		}
		yield return new WaitUntil( IsWaitTimeUp );
	}
}
