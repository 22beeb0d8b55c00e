/*
 * Runs a party-edit screen: one list shows the current deck, and another shows owned characters
 * filtered by the selected feature tab. Tapping a deck thumbnail sets the source character and
 * slot in the shared ChangeInfo. Tapping a candidate then sets the target and previews the stat
 * change. The decide button, or dragging one deck thumbnail onto another, sends a SetDeck request
 * with ChangeInfo as user data, and setDeckCallBack reads it back to rebuild the deck. tabGuard
 * blocks swaps, decide and long taps while the equipment sub-scene is open, and Update
 * re-evaluates the decide button every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using GameRequest;
using GameObjectExtensions;
using Thumbnail;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PartyCreate : MyPageSceneBase {
	[SerializeField, NotNull, Header("GameObject")]
	private AfterStatus		afterStatus = default(AfterStatus);
	[SerializeField, NotNull]
	private StatusTable		statusTable = default(StatusTable);
	[SerializeField, NotNull]
	private Button			decideButton = default(Button);
	[SerializeField, NotNull]
	private RectTransform	deckRoot = default(RectTransform);
	[SerializeField, NotNull]
	private RectTransform	partyRoot = default(RectTransform);
	[SerializeField, NotNull]
	private GameObject		HelpRoot = default(GameObject);
	[SerializeField, NotNull, Header("FilterButton")]
	private Button			atkButton = default(Button);
	[SerializeField, NotNull]
	private Button			defButton = default(Button);
	[SerializeField, NotNull]
	private Button			hpButton  = default(Button);
	[SerializeField, NotNull]
	private Button			tecButton = default(Button);
	[SerializeField, NotNull]
	private Button			mndButton = default(Button);

	/// <summary>
	/// Deck list component; it is destroyed and re-added on this GameObject on every rebuild.
	/// </summary>
	private CharacterList	deckList	= null;
	private CharacterList	partyList	= null;
	private ChangeInfo		changeInfo	= null;

	/// <summary>
	/// True from a long tap until the CharaEquip sub-scene returns; swap, decide and further long
	/// taps are ignored meanwhile.
	/// </summary>
	private	bool			tabGuard	= false;

	/// <summary>
	/// Character of the last selected deck thumbnail; SetInteractable disables this character in
	/// the party list.
	/// </summary>
	private QmaEnums.CharaId	targetCharaId = QmaEnums.CharaId.Invalid;

	/// <summary>
	/// Pending replacement, filled step by step by the tap handlers and passed through the request
	/// as user data.
	/// </summary>
	private class ChangeInfo {
		public QmaEnums.CharaId		FromCharaId = QmaEnums.CharaId.Invalid;
		public QmaEnums.CharaId		ToCharaId	= QmaEnums.CharaId.Invalid;
		public QmaEnums.CharaFeature	SelectFeature;
		/// <summary>
		/// One-based deck slot: deck index 0 gives slot 1.
		/// </summary>
		public int						Slot;
	}

	public override void Exit() {
		Close();

		base.Exit();
	}

	private void Close() {
	}

	private void Awake() {
		base.Awake();

		// Registers the black wipe as the step run before the scene exits.
		CoPreExitUserProcess = CoFadeOut();
	}

	protected override IEnumerator Start() {
		// Defaults to the first deck character unless the scene argument supplies "chara".
		QmaEnums.CharaId charaId = ResponseCacheBase<CharacterCache>.Instance.Deck[ 0 ].CharaId;
		Hashtable sceneArg = userData.sceneArg as Hashtable;
		if ( sceneArg != null )
		{
			charaId = (QmaEnums.CharaId)sceneArg[ "chara" ];
		}

		// Must exist before onTapFeatureButton, which writes SelectFeature into it.
		changeInfo = new ChangeInfo();
		statusTable.Init();
		// The party list is built before the deck, because onTapDeckThumnail uses partyList
		// without a null check at its ProcessAllThumbnails call.
		onTapFeatureButton( QmaEnums.CharaFeature.Attack, false );

		createDeck( charaId );

		atkButton.onClick.AddListener( delegate { onTapFeatureButton( QmaEnums.CharaFeature.Attack, true ); } );
		defButton.onClick.AddListener( delegate { onTapFeatureButton( QmaEnums.CharaFeature.Defence, true ); } );
		hpButton .onClick.AddListener( delegate { onTapFeatureButton( QmaEnums.CharaFeature.Toughness, true ); } );
		tecButton.onClick.AddListener( delegate { onTapFeatureButton( QmaEnums.CharaFeature.Technique, true ); } );
		mndButton.onClick.AddListener( delegate { onTapFeatureButton( QmaEnums.CharaFeature.Heel, true ); } );

		decideButton.onClick.AddListener( onTapDecide );
		statusTable.SetClickEvent( onTapStatusTable );
		yield return base.Start();

		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();
	}

	private void switchTab( QmaEnums.CharaFeature _feature )
	{
		// Clears the cursor on all five tabs, then lights only the chosen one; an unlisted feature
		// leaves none lit.
		atkButton.gameObject.FindChild( "Cursol" ).SetActive( false );
		defButton.gameObject.FindChild( "Cursol" ).SetActive( false );
		hpButton .gameObject.FindChild( "Cursol" ).SetActive( false );
		tecButton.gameObject.FindChild( "Cursol" ).SetActive( false );
		mndButton.gameObject.FindChild( "Cursol" ).SetActive( false );
		switch ( _feature )
		{
		case QmaEnums.CharaFeature.Attack:
			atkButton.gameObject.FindChild( "Cursol" ).SetActive( true );
			break;
		case QmaEnums.CharaFeature.Defence:
			defButton.gameObject.FindChild( "Cursol" ).SetActive( true );
			break;
		case QmaEnums.CharaFeature.Toughness:
			hpButton.gameObject.FindChild( "Cursol" ).SetActive( true );
			break;
		case QmaEnums.CharaFeature.Technique:
			tecButton.gameObject.FindChild( "Cursol" ).SetActive( true );
			break;
		case QmaEnums.CharaFeature.Heel:
			mndButton.gameObject.FindChild( "Cursol" ).SetActive( true );
			break;
		default:
			break;
		}
	}

	private void deleteDeckList() {
		if ( deckList == null ) return;
		// Removing the old component before adding a new one keeps only one deck list, together
		// with its listeners, on this GameObject.
		DestroyImmediate( deckList );
		deckList = null;
	}
	private void deletePartyList() {
		if ( partyList == null ) return;
		DestroyImmediate( partyList );
		partyList = null;
	}

	private void createDeck( QmaEnums.CharaId _charaId )
	{
		deleteDeckList();
		deckList = gameObject.AddComponent<CharacterList>();
		deckList.Initialize( deckRoot );
		deckList.GeneratePossessionsDeckListForPartyEdit();
		deckList.onLongTap .AddListener( onLongTapDeckThumbnail );
		deckList.onSelect  .AddListener( onTapDeckThumnail );
		deckList.onSwapThumbnail.AddListener( onSwapDeck );
		deckList.AddSingleSelectEvent();
		// Preselects the thumbnail whose charaId matches; each thumbnail is cast to
		// CharacterThumbnail.
		deckList.SetSelectedByMatchFunc( true, delegate(ThumbnailBase _thumbnail) { CharacterThumbnail th = _thumbnail as CharacterThumbnail; if ( th.charaId == _charaId ) { return true; } return false; } );
		deckList.SetEnableButtonSe( true );
	}
	private void createParty( QmaEnums.CharaFeature _feature )
	{
		deletePartyList();
		partyList = gameObject.AddComponent<CharacterList>();
		partyList.Initialize( partyRoot );
		partyList.GeneratePossessionsListForPartyEdit( _feature );
		partyList.onLongTap.AddListener( onLongTapPartyThumbnail );
		// The lambda captures _feature, so a tap records the feature of the tab this list was
		// built for.
		partyList.onSelect .AddListener( (_thumbnail,_select) => { onTapPartyThumnail( _thumbnail,_select, _feature); });
		partyList.AddSingleSelectEvent();
		partyList.SetEnableButtonSe( true );
	}

	private void setAfterStatus( QmaCharacterInstanceData _from, QmaCharacterInstanceData _to )
	{
		// The preview compares power and three emblems; when both arguments are the same data, no
		// change is shown.
		List<AfterStatus.CharacterParameterId> parameters = new List<AfterStatus.CharacterParameterId>();
		parameters.Add( AfterStatus.CharacterParameterId.POWER );
		parameters.Add( AfterStatus.CharacterParameterId.EMBLEM1 );
		parameters.Add( AfterStatus.CharacterParameterId.EMBLEM2 );
		parameters.Add( AfterStatus.CharacterParameterId.EMBLEM3 );
		afterStatus.SetNode( _from, _to, parameters );
	}

	private void onSwapDeck( ThumbnailBase _dragThumb, ThumbnailBase _replaceThumb )
	{
		if ( tabGuard ) { return; }

		CharacterThumbnail dragThumb    = _dragThumb    as CharacterThumbnail;
		CharacterThumbnail replaceThumb = _replaceThumb as CharacterThumbnail;

		int deckIndex = deckList.GetThumbnailIndex( dragThumb );
		// The slot comes from the dragged thumbnail's position, while the replaced character is
		// recorded as the source.
		int slot = deckIndex + 1;

		changeInfo.FromCharaId   = replaceThumb.charaId;
		changeInfo.ToCharaId     = dragThumb.charaId;

		// Success goes to setDeckCallBack with changeInfo; the final delegate only calls Close.
		GameRequest.Character.SetDeck( dragThumb.charaId, slot, setDeckCallBack, changeInfo, delegate(RequestParameter _parameter)
		{
			Close();
		} );
	}

	private void onTapFeatureButton( QmaEnums.CharaFeature _feature, bool _playSe )
	{
		if ( _playSe ) {
			SoundPlayer.PlaySe( "SD_QUIZ_GENRE_SELECT" );
		}
		switchTab( _feature );
		changeInfo.SelectFeature = _feature;
		createParty( _feature );
		// Rebuilding the list loses per-thumbnail state, so interactability is recomputed against
		// targetCharaId.
		partyList.ProcessAllThumbnails( SetInteractable );
	}

	private void onLongTapPartyThumbnail( ThumbnailBase _thumbnail )
	{
		CharacterThumbnail thumbnail = _thumbnail as CharacterThumbnail;
		// Thumbnails with an Invalid charaId are ignored.
		if ( thumbnail.charaId == QmaEnums.CharaId.Invalid ) { return; }

		if ( tabGuard ) { return; }
		tabGuard = true;

		// Wipes to black, then opens CharaEquip with "party" false; the deck variant passes true.
		StartCoroutine( startWipe( delegate
		{
			Hashtable sceneArg = new Hashtable();
			sceneArg[ "chara" ] = thumbnail.charaId;
			sceneArg[ "party" ] = false;
			AddSubScene( "CharaEquip", sceneArg, ( _userData ) => {
				ScreenInfo.WipeOut();
				// After the sub-scene returns, every thumbnail in both lists reloads from its
				// current id before the guard is released.
				partyList.ProcessAllThumbnails( delegate(ThumbnailBase _th) { _th.ReloadDataFromCurrentId(); } );
				deckList .ProcessAllThumbnails( delegate(ThumbnailBase _th) { _th.ReloadDataFromCurrentId(); } );
				tabGuard = false;
			} );
		} ) );
	}

	private void onLongTapDeckThumbnail( ThumbnailBase _thumbnail )
	{
		CharacterThumbnail thumbnail = _thumbnail as CharacterThumbnail;
		if ( thumbnail.charaId == QmaEnums.CharaId.Invalid ) { return; }

		if ( tabGuard ) { return; }
		tabGuard = true;

		StartCoroutine( startWipe( delegate
		{
			Hashtable sceneArg = new Hashtable();
			sceneArg[ "chara" ] = thumbnail.charaId;
			sceneArg[ "party" ] = true;
			AddSubScene( "CharaEquip", sceneArg, ( _userData ) => {
				ScreenInfo.WipeOut();
				thumbnail.ReloadDataFromCurrentId();
				// The status table is refreshed only when the edited deck character is the
				// selected one.
				if ( thumbnail.selected ) { statusTable.SetCharaId( thumbnail.charaId );}
				partyList.ProcessAllThumbnails( delegate(ThumbnailBase _th) { _th.ReloadDataFromCurrentId(); } );
				deckList .ProcessAllThumbnails( delegate(ThumbnailBase _th) { _th.ReloadDataFromCurrentId(); } );
				tabGuard = false;
			} );
		} ) );
	}

	private void onTapDeckThumnail( ThumbnailBase _thumbnail, bool _select )
	{
		// Deselection events are ignored; only a new selection changes state.
		if ( _select == false ) { return; }

		CharacterThumbnail thumbnail = _thumbnail as CharacterThumbnail;
		targetCharaId = thumbnail.charaId;
		statusTable.SetCharaId( targetCharaId );

		int deckIndex = deckList.GetThumbnailIndex( _thumbnail );

		changeInfo.FromCharaId = targetCharaId;
		// Clearing the target keeps decide disabled until a candidate is tapped again.
		changeInfo.ToCharaId   = QmaEnums.CharaId.Invalid;
		changeInfo.Slot        = deckIndex + 1;

		if ( partyList != null )
		{
			// Drops any candidate that was chosen for the previous slot.
			partyList.ClearSelect();
		}

		QmaCharacterInstanceData data = ResponseCacheBase<CharacterCache>.Instance.Find( targetCharaId );

		// Previews the character against itself, so no change is shown yet.
		setAfterStatus( data, data );

		partyList.ProcessAllThumbnails( SetInteractable );

		// Jumps to the tab of the deck character's feature; this rebuilds the party list and so
		// clears its selection.
		if ( changeInfo.SelectFeature != thumbnail.detailData.feature_id )
		{
			onTapFeatureButton( thumbnail.detailData.feature_id, false );
		}
	}

	private void onTapPartyThumnail( ThumbnailBase _thumbnail, bool _select, QmaEnums.CharaFeature _feature )
	{
		if ( _select == false ) { return; }

		CharacterThumbnail thumbnail = _thumbnail as CharacterThumbnail;

		changeInfo.ToCharaId      = thumbnail.charaId;
		changeInfo.SelectFeature  = _feature;

		// The source comes from whatever FromCharaId the last deck tap or swap left behind.
		QmaCharacterInstanceData from = ResponseCacheBase<CharacterCache>.Instance.Find( changeInfo.FromCharaId );
		QmaCharacterInstanceData to   = ResponseCacheBase<CharacterCache>.Instance.Find( changeInfo.ToCharaId );

		setAfterStatus( from, to );
	}

	private void onTapDecide()
	{
		// The decide button is also disabled by Update, but the check is repeated here on tap.
		if ( !isTapDecideButton() ) { return; }
		if ( tabGuard ) { return; }

		SoundPlayer.PlaySe( "SD_MODE_SELECT" );

		QmaEnums.CharaId toCharaId = changeInfo.ToCharaId;
		int              slot      = changeInfo.Slot;

		GameRequest.Character.SetDeck( toCharaId, slot, setDeckCallBack, changeInfo, delegate(RequestParameter _parameter)
		{
			Close();
		} );
	}

	private void onTapStatusTable( StatusTable.TagType _type ) {
		// Help is visible only while the CHARACTER tag is active.
		this.HelpRoot.SetActive( _type == StatusTable.TagType.CHARACTER );
	}

	private void setDeckCallBack( RequestParameter _parameter )
	{
		bool bError = QmaRequest.IsErrorResponse( _parameter );
		
		// On error, only an OK dialog is shown, and the lists and ChangeInfo stay as they were.
		if ( bError ) 
		{
			Dialog buttonDialog = QmaRequest.CreateErrorWithoutCanvas( _parameter );	// エラー文言
			buttonDialog.AddButtonSetOK();	// ボタン
			return;
		}

		ChangeInfo info = _parameter.UserData as ChangeInfo;
		QmaEnums.CharaId toCharaId = info.ToCharaId;
		QmaEnums.CharaFeature feature = info.SelectFeature;

		HeaderStatus.SyncUserParameter();

		List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.Deck;

		// Rebuilds the deck with the newly placed character preselected.
		createDeck( toCharaId );

		// Recomputes party interactability after the deck change.
		partyList.ProcessAllThumbnails( SetInteractable );
	}

	private void SetInteractable( ThumbnailBase _thumbnail )
	{
		QmaEnums.CharaId charaId = targetCharaId;
		CharacterThumbnail thumbnail = _thumbnail as CharacterThumbnail;

		// A missing cache entry means the thumbnail cannot be refreshed and must stay disabled.
		QmaCharacterInstanceData data = ResponseCacheBase<CharacterCache>.Instance.Find( thumbnail.charaId );
		if ( data != null ) {
			thumbnail.ReloadDataFromCurrentId();
		}

		// Example: with deck character X selected, X's thumbnail is disabled, a character absent
		// from the cache is disabled, and every other thumbnail is enabled.
		if ( thumbnail.charaId == charaId )
		{
			thumbnail.SetInteractable( false );	// 押下不可にする
		}
		else
		{
			if ( data == null ) {
				thumbnail.SetInteractable( false );	// 押下不可にする
			} else {
				thumbnail.SetInteractable( true );	// 押下不可解除
			}
		}
	}

	private IEnumerator startWipe( UnityAction _action )
	{
		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
		yield return ScreenInfo.WaitWipe();

		// Equals(null) is true for a destroyed UnityEngine.Object, so the action is skipped if its
		// target was destroyed during the wipe.
		if ( _action != null && _action.Target != null && !_action.Target.Equals( null ) ) {
			_action.Invoke();
		}
	}

	private bool isTapDecideButton()
	{
		// Decide needs both ends set and different characters; for example, From A with To A
		// returns false.
		if ( changeInfo.FromCharaId == QmaEnums.CharaId.Invalid ) { return false; }
		if ( changeInfo.ToCharaId   == QmaEnums.CharaId.Invalid ) { return false; }
		if ( changeInfo.FromCharaId == changeInfo.ToCharaId     ) { return false; }
		return true;
	}

	private void updateDecideButton()
	{
		decideButton.interactable = isTapDecideButton();
	}

	private void Update()
	{
		// Polls every frame instead of updating the button inside each handler.
		updateDecideButton();
	}

	private IEnumerator CoFadeOut()
	{
		// Fades the screen to black and waits for the wipe; Awake installs this as the pre-exit
		// step.
		ScreenInfo.WipeIn( ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other );
		yield return ScreenInfo.WaitWipe();
	}
}
