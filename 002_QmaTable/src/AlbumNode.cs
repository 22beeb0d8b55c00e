/*
 * Displays one album entry for a card fragment: a pooled thumbnail with a bonus tooltip,
 * recommended power, training level, an experience gauge, reward lines and grow/move buttons.
 * InitializeNode reads the album cache entry and the fragment master entry for an id, stores the
 * callbacks, builds the thumbnail, fills the display through setupDisp and wires the button
 * listeners. A grow tap sets tapGuard, calls the grow callback and sends a MultiLevelUp request.
 * The response clears the guard and, on success, re-reads the cache, redraws through setupDisp and
 * calls the grow-end callback.
 */
using Const;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using static ObjNullChecker;

public class AlbumNode : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	private GameObject thumbnailRoot = null;

	[SerializeField]
	[NotNull]
	private TextMeshProUGUI recommendPower = null;

	[SerializeField]
	[NotNull]
	private TextMeshProUGUI level = null;

	[SerializeField]
	[NotNull]
	private GameObject gaugeRoot = null;

	[SerializeField]
	[NotNull]
	private Image gaugeNow = null;

	[SerializeField]
	[NotNull]
	private GameObject complete = null;

	[SerializeField]
	[NotNull]
	private TextMeshProUGUI exp = null;

	[SerializeField]
	[NotNull]
	private TextMeshProUGUI rewardLog1 = null;

	[SerializeField]
	[NotNull]
	private TextMeshProUGUI rewardLog2 = null;

	[SerializeField]
	[NotNull]
	private Button growButton = null;

	[SerializeField]
	[NotNull]
	private Button moveButton = null;

	/// <summary>
	/// Created in createThumbnail and handed back to the factory pool in OnDestroy instead of being
	/// destroyed with this node.
	/// </summary>
	private Thumbnail.FragmentsThumbnail thumbnail = null;

	/// <summary>
	/// Set by onTapGrow before the request goes out and cleared only in multiLevelUpCallback, so
	/// both tap handlers ignore taps while a grow request is pending; InitializeNode also resets
	/// it.
	/// </summary>
	private bool tapGuard = false;


	/// <summary>
	/// Kept so multiLevelUpCallback can redraw the buttons with the same layout the node was
	/// initialized with.
	/// </summary>
	private NodeType nodeType = NodeType.MoveAndGrow;
	/// <summary>
	/// Each callback receives the fragment id and is invoked only when its target is non-null and
	/// does not equal null, which skips targets such as destroyed Unity objects.
	/// </summary>
	UnityAction<uint> growAction = null;
	UnityAction<uint> moveAction = null;
	UnityAction<uint> growEndAction = null;

	/// <summary>
	/// The state a button shows is its own flag ANDed with activeFlg, so disabling the whole node
	/// keeps the per-button choice made by setupButton.
	/// </summary>
	private bool activeFlg = true;
	private bool growInteractable = true;
	private bool moveInteractable = true;

	/// <summary>
	/// Example: with growInteractable false from setupButton, SetButtonInteractable(true) still
	/// leaves grow disabled while move follows moveInteractable.
	/// </summary>
	public void SetButtonInteractable( bool _interactable )
	{
		activeFlg = _interactable;
		growButton.interactable = growInteractable && activeFlg;
		moveButton.interactable = moveInteractable && activeFlg;
	}

	private void setGrowInteractable( bool _interactable )
	{
		growInteractable = _interactable;
		growButton.interactable = growInteractable && activeFlg;
	}

	private void setMoveInteractable( bool _interactable )
	{
		moveInteractable = _interactable;
		moveButton.interactable = moveInteractable && activeFlg;
	}

	private void Awake()
	{
	}

	/// <summary>
	/// ノードの初期化
	/// </summary>
	/// <param name="_fragmentsId">カード欠片ID</param>
	/// <param name="_nodeType">ノードタイプ</param>
	/// <param name="_growAction">修練時のアクション</param>
	/// <param name="_moveAction">移動時のアクション</param>
	public void InitializeNode( uint _fragmentsId, NodeType _nodeType, UnityAction<uint> _growAction, UnityAction<uint> _moveAction )
	{
		// Passes null as the grow-end callback, so nothing is notified after a successful grow.
		InitializeNode( _fragmentsId, _nodeType, _growAction, _moveAction, null );
	}

	/// <summary>
	/// ノードの初期化.
	/// 修練終了まで選択できないようにする為に終了通知コールバックを追加.
	/// </summary>
	/// <param name="_fragmentsId">カード欠片ID</param>
	/// <param name="_nodeType">ノードタイプ</param>
	/// <param name="_growAction">修練時のアクション</param>
	/// <param name="_moveAction">移動時のアクション</param>
	/// <param name="_growEndAction">修練終了時のアクション</param>
	public void InitializeNode( uint _fragmentsId, NodeType _nodeType, UnityAction<uint> _growAction, UnityAction<uint> _moveAction, UnityAction<uint> _growEndAction )
	{
		// The cache entry supplies level, counts, ownership and bonuses, and the master entry
		// supplies rarity and thumbnail data.
		QmaAlbumInstanceData albumInstance = ResponseCacheBase<AlbumCache>.Instance.Find( _fragmentsId );
		QmaTableTypes.FragmentsDetail fragmentsDetail = Master.FragmentsAccessor.Find( _fragmentsId );

		tapGuard = false;
		nodeType = _nodeType;
		growAction = _growAction;
		moveAction = _moveAction;
		growEndAction = _growEndAction;

		createThumbnail( fragmentsDetail, albumInstance );
		setupDisp( fragmentsDetail, albumInstance, nodeType );

		// The lambdas capture _fragmentsId, so every tap reports the id this node was initialized
		// with.
		growButton.onClick.AddListener( () => { onTapGrow( _fragmentsId ); } );
		moveButton.onClick.AddListener( () => { onTapMove( _fragmentsId ); } );
	}

	private void createThumbnail( QmaTableTypes.FragmentsDetail _fragmentsDetail, QmaAlbumInstanceData _albumInstance )
	{
		// The thumbnail is view-only with the new mark hidden, and it is interactable only when
		// the fragment is owned (GetFlag).
		thumbnail = Thumbnail.Factory.CreateFragmentsThumbnail( thumbnailRoot.transform, Thumbnail.Factory.ThumbnailSize.Normal );
		thumbnail.SetFromDetail( _fragmentsDetail );
		thumbnail.SetThumbnailSettings( ThumbnailSettings.ThumbnailList );
		thumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.View;
		thumbnail.isNewVisible = false;
		thumbnail.SetInteractable( _albumInstance.GetFlag );

		// Each bonus slot becomes its label, "+", and four times its BonusAll value. Any type
		// outside the five cases leaves the text empty. Example: Atk with BonusAll1 = 3 gives the
		// ATK label followed by "+12".
		string bonusText1 = string.Empty;
		switch ( _albumInstance.BonusType1 ) {
			case QmaEnums.BonusStatusParam.Hp:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_HP_JP" ) + "+" + ( _albumInstance.BonusAll1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Atk:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_ATK_JP" ) + "+" + ( _albumInstance.BonusAll1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Def:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_DEF_JP" ) + "+" + ( _albumInstance.BonusAll1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Tec:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_TEC_JP" ) + "+" + ( _albumInstance.BonusAll1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Mnd:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_MND_JP" ) + "+" + ( _albumInstance.BonusAll1 * 4 );
				break;
		}

		string bonusText2 = string.Empty;
		switch ( _albumInstance.BonusType2 ) {
			case QmaEnums.BonusStatusParam.Hp:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_HP_JP" ) + "+" + ( _albumInstance.BonusAll2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Atk:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_ATK_JP" ) + "+" + ( _albumInstance.BonusAll2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Def:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_DEF_JP" ) + "+" + ( _albumInstance.BonusAll2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Tec:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_TEC_JP" ) + "+" + ( _albumInstance.BonusAll2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Mnd:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_MND_JP" ) + "+" + ( _albumInstance.BonusAll2 * 4 );
				break;
		}

		// If only one slot has text, it is used alone; if both do, they are joined by a newline;
		// if neither does, the tooltip is left unchanged.
		string addBonus = string.Empty;
		if ( bonusText1.Length <= 0 ) {
			addBonus = bonusText2;
		} else {
			addBonus = bonusText1;

			if ( bonusText2.Length > 0 ) {
				addBonus = addBonus + "\n" + bonusText2;
			}
		}

		if ( addBonus.Length > 0 ) {
			// Appended on a new line after the tooltip text that SetFromDetail produced.
			thumbnail.ToolTipText += "\n" + Master.StringAccessor.GetFormat( "ALBUM_GAIN_POWER", addBonus );
		}

		// Unowned fragments also get the NotPossession alert, in addition to the non-interactable
		// thumbnail.
		if( !_albumInstance.GetFlag )
		{
			thumbnail.SetAlert( Thumbnail.ElementAlert.Alert.NotPossession );
		}
	}

	/// <summary>
	/// Called from InitializeNode and again from multiLevelUpCallback. Because of that, each helper
	/// sets both the shown and the hidden state of everything it touches, so a redraw fully
	/// replaces the previous state.
	/// </summary>
	private void setupDisp( QmaTableTypes.FragmentsDetail _fragmentsDetail, QmaAlbumInstanceData _albumInstance, NodeType _nodeType )
	{
		//推奨戦力
		recommendPower.text = Master.MultiRoomAccessor.FindRecommendPower( _fragmentsDetail.rarity, _albumInstance.Level ) + "";
		//レベル
		level.text = "修練Lv" + _albumInstance.Level;

		setupGauge( _albumInstance.MultiCount, _albumInstance.MaxCount );
		setupReward( _fragmentsDetail, _albumInstance );
		setupButton( _albumInstance, _nodeType );
	}

	//報酬の表示
	private void setupReward( QmaTableTypes.FragmentsDetail _fragmentsDetail, QmaAlbumInstanceData _albumInstance )
	{
		// Each reward line is shown only when its bonus type is not None. It uses BonusTotal,
		// where the tooltip uses BonusAll, again times four. Example: Def with BonusTotal2 = 10
		// shows "+40".
		rewardLog1.gameObject.SetActive( _albumInstance.BonusType1 != QmaEnums.BonusStatusParam.None );
		rewardLog2.gameObject.SetActive( _albumInstance.BonusType2 != QmaEnums.BonusStatusParam.None );

		string bonusText1 = string.Empty;
		switch ( _albumInstance.BonusType1 ) {
			case QmaEnums.BonusStatusParam.Hp:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_HP_JP" ) + "+" + ( _albumInstance.BonusTotal1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Atk:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_ATK_JP" ) + "+" + ( _albumInstance.BonusTotal1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Def:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_DEF_JP" ) + "+" + ( _albumInstance.BonusTotal1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Tec:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_TEC_JP" ) + "+" + ( _albumInstance.BonusTotal1 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Mnd:
				bonusText1 = Master.StringAccessor.Get( "WORD_PT_MND_JP" ) + "+" + ( _albumInstance.BonusTotal1 * 4 );
				break;
		}

		string bonusText2 = string.Empty;
		switch ( _albumInstance.BonusType2 ) {
			case QmaEnums.BonusStatusParam.Hp:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_HP_JP" ) + "+" + ( _albumInstance.BonusTotal2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Atk:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_ATK_JP" ) + "+" + ( _albumInstance.BonusTotal2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Def:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_DEF_JP" ) + "+" + ( _albumInstance.BonusTotal2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Tec:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_TEC_JP" ) + "+" + ( _albumInstance.BonusTotal2 * 4 );
				break;
			case QmaEnums.BonusStatusParam.Mnd:
				bonusText2 = Master.StringAccessor.Get( "WORD_PT_MND_JP" ) + "+" + ( _albumInstance.BonusTotal2 * 4 );
				break;
		}

		rewardLog1.text = bonusText1;
		rewardLog2.text = bonusText2;
	}
	//ゲージ、Lv、EXPの表示
	private void setupGauge( uint _now, uint _max )
	{
		// The values are uint, so "<= 0" means zero. The entry counts as complete only at 0/0,
		// which shows the complete badge and hides the level, gauge and exp text. 5/0 is not
		// complete.
		bool isCompleted = _now <= 0 && _max == 0;

		//完了
		if ( isCompleted ) {
			complete.SetActive( true );
			level.gameObject.SetActive( false );
			gaugeRoot.SetActive( false );
			exp.gameObject.SetActive( false );
		} else {
			//未完了
			complete.SetActive( false );
			level.gameObject.SetActive( true );
			gaugeRoot.SetActive( true );
			exp.gameObject.SetActive( true );
		}

		// A max of 0 gives an empty gauge instead of dividing by zero; 30/120 gives 0.25. The text
		// always shows the raw counts, e.g. "150/120".
		gaugeNow.fillAmount = _max <= 0 ? 0.0f : (float)_now / (float)_max;
		exp.text = _now + "/" + _max;
	}
	//ボタンの表示
	private void setupButton( QmaAlbumInstanceData _albumInstance, NodeType _nodeType )
	{
		// MoveAndGrow shows exactly one button parent. Grow is always enabled and move only when
		// the fragment is owned. 0/0 shows move, 120/120 or 5/0 shows grow, and 50/120 shows move.
		if ( _nodeType == NodeType.MoveAndGrow ) {
			setGrowInteractable( true );
			setMoveInteractable( _albumInstance.GetFlag );

			//EXPが０　かつ　最大値０　の場合うつるボタンを表示
			if ( _albumInstance.MultiCount <= 0 && _albumInstance.MaxCount <= 0 ) {
				growButton.transform.parent.gameObject.SetActive( false );
				moveButton.transform.parent.gameObject.SetActive( true );
			}
			//EXP >= 最大値の場合おれるボタンを表示
			else if ( _albumInstance.MultiCount >= _albumInstance.MaxCount ) {
				growButton.transform.parent.gameObject.SetActive( true );
				moveButton.transform.parent.gameObject.SetActive( false );
			} else {
				growButton.transform.parent.gameObject.SetActive( false );
				moveButton.transform.parent.gameObject.SetActive( true );
			}

		} else if ( _nodeType == NodeType.Grow ) {

			//EXPが０　かつ　最大値０　の場合おれるボタンを押せない
			if ( _albumInstance.MultiCount <= 0 && _albumInstance.MaxCount <= 0 ) {
				setGrowInteractable( false );
				//EXP >= 最大値
			} else if ( _albumInstance.MultiCount >= _albumInstance.MaxCount ) {
				setGrowInteractable( true );
			} else {
				setGrowInteractable( false );
			}

			// Grow mode always shows only the grow button. It is enabled only when MultiCount >=
			// MaxCount and the counts are not both zero, e.g. 120/120 enabled, 50/120 and 0/0
			// disabled.
			growButton.transform.parent.gameObject.SetActive( true );
			moveButton.transform.parent.gameObject.SetActive( false );

		} else {
			// NodeType.None and any other value hide both buttons.
			growButton.transform.parent.gameObject.SetActive( false );
			moveButton.transform.parent.gameObject.SetActive( false );
		}
	}
	/// <summary>
	/// Respects tapGuard but never sets it, so move taps can repeat. The sound plays even when no
	/// live callback exists.
	/// </summary>
	private void onTapMove( uint _fragmentsId )
	{
		// タップ防止
		if ( tapGuard ) { return; }

		// SE
		SoundPlayer.PlaySe( "SD_MODE_SELECT" );

		// 移動のコールバックに移動の指示を投げる
		if ( moveAction != null && moveAction.Target != null && !moveAction.Target.Equals( null ) ) {
			moveAction( _fragmentsId );
		}
	}

	/// <summary>
	/// The guard is set before anything else, so a second tap on either button is ignored until the
	/// response arrives. The grow callback runs before the request is sent, not after its result.
	/// The id goes along as user data for multiLevelUpCallback to read back.
	/// </summary>
	private void onTapGrow( uint _fragmentsId )
	{
		// タップ防止
		if ( tapGuard ) { return; }

		// タップ防止
		tapGuard = true;

		// SE
		SoundPlayer.PlaySe( "SD_MODE_SELECT" );

		// おれるのコールバックにおれるの指示を投げる
		if ( growAction != null && growAction.Target != null && !growAction.Target.Equals( null ) ) {
			growAction( _fragmentsId );
		}

		// 修練経験値をまとめて消費する.
		GameRequest.Fragments.MultiLevelUp( _fragmentsId, multiLevelUpCallback, _fragmentsId, null );
	}

	//修練通信のコールバック
	private void multiLevelUpCallback( RequestParameter _parameter )
	{
		//タップ防止解除
		tapGuard = false;

		//失敗
		if ( QmaRequest.IsErrorResponse( _parameter ) ) {
			// On error the guard is already cleared and an OK dialog is shown; the display is not
			// redrawn and growEndAction does not run.
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas( _parameter );
			dialog.AddButtonSetOK();
		} else {
			//UIを切り替え

			uint fragmentsId = (uint)_parameter.UserData;
			// The user parameters are synced to the header first. The id comes back from UserData
			// as the uint that onTapGrow sent, and the node redraws from the refreshed cache with
			// the stored nodeType.
			HeaderStatus.SyncUserParameter();
			QmaAlbumInstanceData albumInstance = ResponseCacheBase<AlbumCache>.Instance.Find( fragmentsId );
			QmaTableTypes.FragmentsDetail fragmentsDetail = Master.FragmentsAccessor.Find( fragmentsId );
			setupDisp( fragmentsDetail, albumInstance, nodeType );

			// Runs only on success and only after the redraw, so its receiver sees the updated
			// node.
			if ( ( growEndAction != null ) && ( growEndAction.Target != null ) && ( !growEndAction.Target.Equals( null ) ) ) {
				growEndAction( fragmentsId );
			}
		}
	}

	private void OnDestroy()
	{
		//サムネイル廃棄
		if ( thumbnail != null ) {
			// The thumbnail came from the factory, so it is returned to the pool rather than left
			// to be destroyed.
			Thumbnail.Factory.ReturnPool( thumbnail );
		}
	}

#region Enum
	//ノードの種類
	public enum NodeType
	{
		None,           //なし
		MoveAndGrow,    //おれる・うつる
		Grow,           //おれる
	}
#endregion
}
