/*
 * Drives a weapon page where the player picks a base weapon, taps one of its skill slots, picks a
 * fragment material, confirms in a dialog, sends an add-skill request and then shows a result
 * sub-scene. One coroutine, started from Start, reads currentMode every frame. It handles each
 * mode either inline or by waiting on a nested coroutine. The UI callbacks (thumbnail, slot,
 * marquee, level-up button, dialog buttons, API response, sub-scene end) mostly write currentMode
 * or flags that the loop reads on its next pass. The shared state is the base weapon, the 1-based
 * chosen slot, m_bSlotSelect together with m_marqueeList.ChoiceFragments, and the dialog and
 * request flags.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Master;
using Thumbnail;

public class WeaponFragmentsMarge : MyPageSceneBase
{
	/// <summary>
	/// Sub-states of CoWeaponFragmentsMargeWait: CreateDialog waits for the dialog, DecidedWait
	/// waits for a button, and the Yes or No callbacks set Decided or Cancel.
	/// </summary>
	public enum MargeWaiteState
	{
		Wait,
		CreateDialog,
		DecidedWait,
		Decided,
		Cancel,
	}

	/// <summary>
	/// Sub-states of CoWeaponFragmentsMarge: APICall sends the request, APIWait polls the callback
	/// flags, AnimIn opens the result scene and AnimWait idles until currentMode changes.
	/// </summary>
	public enum MargeState
	{
		Wait,
		APICall,
		APIWait,
		AnimIn,
		AnimWait,
	}

	public enum SlotChoiceState
	{
		Wait,
		SlotChoice,
	}

	/// <summary>
	/// BaseChoiceWait, SlotChoiceWait and MaterialChoiceWait do nothing in the main loop and change
	/// only when a UI callback writes a new mode; CreateList and SkillViewState each run for one
	/// frame and move on.
	/// </summary>
	public enum WeaponFragmentsMargeMode
	{
		BaseChoiceWait,
		BaseChoice,
		SlotChoiceWait,
		SlotChoice,
		CreateList,
		MaterialChoiceWait,
		MaterialChoice,
		SkillViewState,
		MargeDecidedWait,
		SelectWaitState,
		MargeWait,
		MargeAnim,
	}

	[SerializeField, ObjNullChecker.NotNull, Header("GameObjects") ]
	private GameObject m_baseListObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_baseCardPos = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private WeaponFragmentsMargeMarqueeList m_marqueeList = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private Transform m_slotRoot = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private Canvas m_canvas = null;
	[SerializeField, ObjNullChecker.NotNull ] 
	private TooltipDisplayArea m_tooltipDisplayArea = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private ExecutionButton m_buttonLevelUp = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_baseChoiceObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_baseCursorObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_fragmentsChoiceObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_fragmentsCursorObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_skillSlotCursorObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_resultCursorObj = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private Animator m_windowAnim = null;
	[SerializeField, ObjNullChecker.NotNull ]
	private GameObject m_deathblowButtonObj = null;

	/// <summary>
	/// Written only through SetWeaponFragmentsMargeMode; the nested coroutines keep looping only
	/// while it still equals their own mode.
	/// </summary>
	private WeaponFragmentsMargeMode currentMode = WeaponFragmentsMargeMode.BaseChoiceWait;

	private WeaponList m_weaponList = null;
	private Thumbnail.FragmentsList m_fragmentsList = null;

	/// <summary>
	/// Serial of the chosen base weapon; 0 means none, and CoWeaponBaseChoice compares a new pick
	/// against it before overwriting it.
	/// </summary>
	private ulong m_baseSerialId = 0;
	private QmaWeaponInstanceData m_baseInstanceData = null;

	private uint m_slotNum = 0;
	/// <summary>
	/// 1-based index of the tapped slot, so 0 means no slot tapped; it is passed as-is to AddSkill
	/// and to the result scene.
	/// </summary>
	private int m_choiceSlotNum = 0;
	private List<WeaponSlotParts> m_skillSlotList = null;
	/// <summary>
	/// Set true just before AddSkill and cleared by ApiCallbackWeaponFragmentsMarge;
	/// m_bRequestSuccess is true only for a non-error response.
	/// </summary>
	private bool m_bRequestWait = false;
	private bool m_bRequestSuccess = false;

	private uint m_choiceSkillInfo = 0;

	#region Dialog light

	/// <summary>
	/// m_bdialog turns true once CreateDialogWindow has built m_dialog, which tells
	/// CoWeaponFragmentsMargeWait to attach the buttons; m_bCheckBox records whether any material
	/// warning was added.
	/// </summary>
	Dialog m_dialog = null;
	bool m_bdialog = false;

	bool m_bCheckBox = false;

	#endregion
	#region WeaponThumbnail

	WeaponThumbnail m_baseWeaponThumb = null;

	// スキルスロット選択フラグ
	bool m_bSlotSelect = false;

	#endregion

	/// <summary>
	/// Write-only entry point that goes through the same setter as the internal transitions.
	/// </summary>
	public WeaponFragmentsMargeMode MargeMode
	{
		set { SetWeaponFragmentsMargeMode(value); }
	}

	/// <summary>
	/// 武器強化モード設定
	/// </summary>
	/// <param name="mode">強化モード</param>
	private void SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode mode )
	{
		currentMode = mode;
	}

	/// <summary>
	/// ヘルプカーソル表示
	/// </summary>
	private void SetCursor()
	{
		// Every flag is false, so each call hides all six help objects, including the skill slot
		// cursor that UnDispHelpCursor leaves alone.
		bool bbaseCh = false;
		bool bbaseCur = false;
		bool bfragCh = false;
		bool bfragCur = false;
		bool bres = false;
		bool bskillCur = false;

		m_baseChoiceObj.SetActive(bbaseCh);
		m_baseCursorObj.SetActive(bbaseCur);
		m_fragmentsChoiceObj.SetActive(bfragCh);
		m_fragmentsCursorObj.SetActive(bfragCur);
		m_resultCursorObj.SetActive(bres);
		m_skillSlotCursorObj.SetActive(bskillCur);
	}


	/// <summary>
	/// 武器強化モードメインコルーチン
	/// </summary>
	/// <returns></returns>
	private IEnumerator WeaponFragmentsMargeMainCorutine()
	{
		// One pass per frame for the page's lifetime: cases using yield return StartCoroutine
		// block the loop until that coroutine ends, and each pass finishes with the yield below,
		// so a newly set mode is handled on a later frame.
		while (true)
		{
			switch (currentMode)
			{
				case WeaponFragmentsMargeMode.BaseChoiceWait:
					break;
				case WeaponFragmentsMargeMode.BaseChoice:
					yield return StartCoroutine(CoWeaponBaseChoice());
					break;
				case WeaponFragmentsMargeMode.SlotChoiceWait:
					break;
				case WeaponFragmentsMargeMode.SlotChoice:
					yield return StartCoroutine(CoWeaponSlotChoice());
					break;
				// Runs once and moves on, so a new material list is created every time the marquee
				// tap sets CreateList.
				case WeaponFragmentsMargeMode.CreateList:
					CreateFragmentsList();
					m_marqueeList.SetFragmentsChoiseState();
					SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.MaterialChoice);
					break;
				case WeaponFragmentsMargeMode.MaterialChoiceWait:
					break;
				case WeaponFragmentsMargeMode.MaterialChoice:
					// The button is priced and enabled only when both a material and a slot are
					// chosen; otherwise this check repeats each frame.
					if( m_marqueeList.ChoiceFragments && m_bSlotSelect )
					{
						m_buttonLevelUp.Button.interactable = true;
						m_buttonLevelUp.Price = m_baseInstanceData.FragmentsMargeCost;
						SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.SkillViewState);
					}
					break;
				case WeaponFragmentsMargeMode.MargeWait:
					// Falls back to MaterialChoice, hiding the cursors and disabling the button,
					// as soon as either choice is cleared.
					if( !m_marqueeList.ChoiceFragments || !m_bSlotSelect )
					{
						UnDispHelpCursor();
						m_buttonLevelUp.Price = 0;
						m_buttonLevelUp.Button.interactable = false;
						SetCursor();
						SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.MaterialChoice);
					}
					break;
				case WeaponFragmentsMargeMode.SkillViewState:
					SetCursor();
					SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.MargeWait);
					break;
				// Blocks the loop until the mode leaves MargeDecidedWait, which a Yes does by
				// setting MargeAnim.
				case WeaponFragmentsMargeMode.MargeDecidedWait:
					yield return StartCoroutine(CoWeaponFragmentsMargeWait());
					break;
				case WeaponFragmentsMargeMode.MargeAnim:
					yield return StartCoroutine(CoWeaponFragmentsMarge());
					break;
				// Reached after a base pick, a slot tap or the end of the result scene. With both
				// choices made, it enables the button and waits for the dialog. With no material,
				// it returns to MaterialChoice. With only the slot missing, it shows the price and
				// stays here.
				case WeaponFragmentsMargeMode.SelectWaitState:
					if( m_marqueeList.ChoiceFragments && m_bSlotSelect )
					{
						m_buttonLevelUp.Price = m_baseInstanceData.FragmentsMargeCost;
						m_buttonLevelUp.Button.interactable = true;
						SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.MargeDecidedWait);
					}
					else if( !m_marqueeList.ChoiceFragments )
					{
						// A serial of 0 means no base weapon, so the price is shown only for a
						// real one.
						if( m_baseInstanceData.SerialId != 0 )
						{
							m_buttonLevelUp.Price = m_baseInstanceData.FragmentsMargeCost;
						}
						m_buttonLevelUp.Button.interactable = false;
						SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.MaterialChoice);
					}
					else if( !m_bSlotSelect )
					{
						m_buttonLevelUp.Price = m_baseInstanceData.FragmentsMargeCost;
					}
					break;
			}
			yield return null;

		}
	}

	/// <summary>
	/// 素材選択リスト
	/// </summary>
	private void CreateFragmentsList()
	{
		// 素材選択ページ作成
		m_fragmentsList = Thumbnail.FragmentsList.Create( m_baseListObj.transform.parent );
		// The list is created under the same parent as the base list and handed to the marquee
		// list.
		m_fragmentsList.SetStackScene( this );
		m_marqueeList.SetFragmentsList( m_fragmentsList );

	}

	/// <summary>
	/// ベース武器選択
	/// </summary>
	private IEnumerator CoWeaponBaseChoice()
	{
		//ベース武器選択
		if( currentMode == WeaponFragmentsMargeMode.BaseChoice )
		{
			// Created once and reused on later base picks.
			if( m_weaponList == null )
			{
				// 武器一覧の作成
				m_weaponList = WeaponList.Create( m_baseListObj.transform.parent );
				m_weaponList.SetStackScene( this );
			}

			// Resets the base area and drops to BaseChoiceWait, so the loop idles afterwards
			// unless the selection callback picks another mode.
			ResetDispInfo();
			WeaponList.WeaponFragmentsCombineResult _weaponResult = new WeaponList.WeaponFragmentsCombineResult();
			m_marqueeList.ResetWindowAnimator();
			yield return m_weaponList.CoSelectWeaponFragmentsCombineBase( m_baseSerialId,
				( WeaponList.WeaponFragmentsCombineResult _result ) =>
				{
					//前と違う場合、選んだスロットの情報の表示を解除する
					if( m_baseSerialId != _result.serialId )
						m_bSlotSelect = false;
					else if( m_choiceSlotNum != 0 ) 
					{
						int result = m_choiceSlotNum - 1;
						QmaTableTypes.SkillDetail detail = m_skillSlotList[result].GetSkillDetail;
						SetTapSlotInfo( detail.skill_id, result );
					}

					_weaponResult = _result;
					m_baseSerialId = _result.serialId;
					m_baseInstanceData = WeaponCache.Instance.Find( m_baseSerialId );

					// A non-zero serial rebuilds the slot buttons and goes to SelectWaitState; 0
					// clears the slot choice and waits for the thumbnail to be tapped again.
					if( m_baseSerialId != 0 ) 
					{
						m_baseWeaponThumb.buttonState = WeaponThumbnail.ButtonState.EquipSlot;
						m_baseWeaponThumb.thumbnailNameVisible = false;
						m_baseWeaponThumb.SetFromInstance( m_baseInstanceData, QmaEnums.CharaId.Invalid );
						SetWeaponSkillSlotInfo();
						SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.SelectWaitState );
					}
					else 
					{
						m_bSlotSelect = false;
						m_baseWeaponThumb.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
						SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.BaseChoiceWait );
					}

					SetCursor();
				}
				,
				(ulong _longTappedSerialId) =>
				{
				}
			);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if( _weaponResult.bCancel )
			{
				sb.AppendFormat("戻る が押されて何も選択されなかった" );
			}

			else
			{
				m_baseInstanceData = WeaponCache.Instance.Find( _weaponResult.serialId );
				sb.AppendFormat("ベース武器: {0} を選択\n", m_baseInstanceData.Detail.name );
			}
		}
	}

	/// <summary>
	/// スロット選択
	/// </summary>
	private IEnumerator CoWeaponSlotChoice()
	{

		// The state is never moved off Wait, so this only yields a frame (two while in SlotChoice)
		// and leaves currentMode unchanged.
		SlotChoiceState state = SlotChoiceState.Wait;

		if(currentMode == WeaponFragmentsMargeMode.SlotChoice)
		{
			switch(state)
			{
				case SlotChoiceState.Wait:
					break;
				case SlotChoiceState.SlotChoice:
					break;
			}
			yield return null;
		}

		yield return null;

	}

	/// <summary>
	/// 素材武器待機
	/// </summary>
	/// <returns></returns>
	private IEnumerator CoWeaponFragmentsMargeWait()
	{
		// CreateDialog re-checks m_bdialog every frame; the loop ends only when currentMode leaves
		// MargeDecidedWait.
		MargeWaiteState state = MargeWaiteState.CreateDialog;

		while(currentMode == WeaponFragmentsMargeMode.MargeDecidedWait)
		{

			switch(state)
			{
				//決定待ち
				case MargeWaiteState.Wait:
					break;
				//ダイアログを呼ぶ
				case MargeWaiteState.CreateDialog:
					if( m_bdialog )
					{
						// The button callbacks only write the local state, which the next loop
						// pass acts on.
						m_dialog.AddButton(Dialog.Button.No, () =>
						{
							state = MargeWaiteState.Cancel;
						}
						);
						// When warnings were added, the Yes button is passed to SetActiveCheckBox
						// along with the DIALOG_YES string.
						if( m_bCheckBox )
						{
							List<Button> buttonList = new List<Button>();
							buttonList.Add( m_dialog.AddButton( Dialog.Button.Yes, () =>
							{
								state = MargeWaiteState.Decided;
							}
							) );

							m_dialog.SetActiveCheckBox( buttonList, StringAccessor.Get("DIALOG_YES") );
						}
						else
						{
							m_dialog.AddButton( Dialog.Button.Yes, () =>
							{
								state = MargeWaiteState.Decided;
							}
							);
						}

						// Leaving CreateDialog at once keeps the buttons from being added again
						// next frame.
						state = MargeWaiteState.DecidedWait;
					}
					break;
				//ダイアログの結果待ち
				case MargeWaiteState.DecidedWait:
					break;
				//決定した場合強化アニメーションへ
				case MargeWaiteState.Decided:
					// MargeAnim ends this loop; clearing m_bdialog makes a later dialog wait for
					// CreateDialogWindow again.
					SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.MargeAnim );
					m_bdialog = false;
					state = MargeWaiteState.CreateDialog;
					break;
				//決定しなかった場合
				case MargeWaiteState.Cancel:
					// The mode stays MargeDecidedWait, so the loop waits here until the button
					// builds a new dialog.
					m_bdialog = false;
					state = MargeWaiteState.CreateDialog;
					break;
			}

			yield return null;

		}
		yield return null;
	}

	/// <summary>
	/// 素材武器レベルチェック 
	/// </summary>
	/// <returns></returns>
	private bool CheckWeaponLevel()
	{
		bool _check = false;
		// Level 1 passes silently; level 2 or more adds a warning.
		if ( 1 < m_marqueeList.FragmentsData.Level ) 
		{
			_check = true;
		}
		return _check;
	}

	/// <summary>
	/// 素材武器限界突破チェック
	/// </summary>
	/// <returns></returns>
	private bool CheckLimitBreak()
	{
		bool _check = false;
		// Any rank above 0 counts as limit-broken.
		if ( 0 < m_marqueeList.FragmentsData.Rank ) 
		{
			_check = true;
		}
		return _check;
	}

	/// <summary>
	/// 素材武器レアリティチェック
	/// </summary>
	/// <returns></returns>
	private bool CheckRarity()
	{
		bool _check = false;
		// The rarity is compared as an int: 0 and 1 pass, 2 and up warn.
		if ( 1 < (int)m_marqueeList.FragmentsData.Detail.rarity ) 
		{
			_check = true;
		}
		return _check;
	}

	/// <summary>
	/// ダイアログ作成
	/// </summary>
	private void CreateDialogWindow()
	{
		// Runs from the level-up button. Each check that holds appends its warning in the order
		// level, limit break, rarity, ahead of the confirmation line. Any warning turns on the
		// check box.
		bool _bLevelCheck = CheckWeaponLevel();
		bool _bLimitBreakCheck = CheckLimitBreak();
		bool _bRarityCheck = CheckRarity();
		m_dialog = DialogManager.Instance.Create();
		m_dialog.SetTitle( Dialog.Title.Confirm );
		string _message = string.Empty;

		//ダイアログにメッセージ追加
		if( _bLevelCheck || _bLimitBreakCheck || _bRarityCheck )
		{
			if( _bLevelCheck )
			{
				_message += StringAccessor.Get("SELL_LEVEL_FRAGMENTS");
			}
			if( _bLimitBreakCheck )
			{
				_message += StringAccessor.Get("SELL_LIMITBREAK_FRAGMENTS");
			}
			if( _bRarityCheck )
			{
				_message += StringAccessor.Get("SELL_RARE_FRAGMENTS");
			}
			m_bCheckBox = true;
		}
		else
		{
			m_bCheckBox = false;
		}
			
		_message += "合成します。よろしいですか？\n";
		m_dialog.SetMessage( _message );
		m_bdialog = true;
		SoundPlayer.PlaySe("SD_MODE_SELECT");
		SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.MargeDecidedWait );

	}

	/// <summary>
	/// 素材武器により強化
	/// </summary>
	/// <returns></returns>
	private IEnumerator CoWeaponFragmentsMarge()
	{
		// Starts at APICall, so the request goes out on the first pass; the loop ends when
		// OnSceneEndCallback moves the mode to SelectWaitState.
		MargeState state = MargeState.APICall;

		while(currentMode == WeaponFragmentsMargeMode.MargeAnim)
		{
			switch(state)
			{
				//通信待ち
				case MargeState.Wait:
					break;
				//通信開始
				case MargeState.APICall:
					m_bRequestWait = true;
					// Sends the 1-based slot with the base and material serials; the last lambda
					// receives the request parameters and calls Exit().
					GameRequest.Weapon.AddSkill( m_choiceSlotNum, m_baseInstanceData.SerialId, m_marqueeList.FragmentsData.SerialId, ApiCallbackWeaponFragmentsMarge, null, ( RequestParameter _parameter ) =>
					{
						Exit();
					});
					state = MargeState.APIWait;
					break;
				//通信待ち
				case MargeState.APIWait:
					// An error response skips the result scene and goes straight to AnimWait.
					if (!m_bRequestWait)
					{
						if( m_bRequestSuccess )
						{
							state = MargeState.AnimIn;
						}
						else
						{
							state = MargeState.AnimWait;
						}
					}
					break;
				//アニメーションシーン呼ぶ
				case MargeState.AnimIn:
					CallWeaponFragmentsMargeScene();
					state = MargeState.AnimWait;
					break;
				//アニメーションシーンの終了待ち
				case MargeState.AnimWait:
					break;
			}
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// コールバック
	/// </summary>
	/// <param name="_parameter"></param>
	private void ApiCallbackWeaponFragmentsMarge(RequestParameter _parameter)
	{
		// Both flags are reset first, so every response ends APIWait, and success stays false
		// unless the error check passes.
		m_bRequestWait = false;
		m_bRequestSuccess = false;

		if (QmaRequest.IsErrorResponse(_parameter))
		{
			string errorCode = QmaRequest.GetErrorCode(_parameter);
			string errorMessage = QmaRequest.GetErrorMessage(_parameter);

			// Only an OK button is added; the mode is not changed here.
			Dialog _errorDialog = QmaRequest.CreateErrorWithoutCanvas(_parameter, null);
			_errorDialog.AddButtonSetOK();
			return;
		}

		m_bRequestSuccess = true;

	}

	/// <summary>
	/// スキルスロットリスト作成
	/// </summary>
	private void SetWeaponSkillSlotInfo()
	{

		// Clears the list and destroys the old buttons under m_slotRoot before building new ones.
		m_skillSlotList.Clear();
		m_slotNum = m_baseInstanceData.MaxSkill;
		List<uint> skilinfoList = m_baseInstanceData.Skill;

		foreach( Transform Child in m_slotRoot )
		{
			if ( Child != null )
				GameObject.Destroy( Child.gameObject );
		}

		// Example: MaxSkill 3 with one equipped skill gives slot 0 showing it and not tappable,
		// and slots 1 and 2 showing skill 0 and tappable. When EmptySkillSlotNum is 0, every slot
		// is made tappable.
		for(int i = 0; i < m_slotNum; ++i)
		{
			GameObject _prefab = AbUtil.CreateResourceDefault<GameObject>( "SceneData/MyPage/DeathblowSlot_button.prefab" );
			GameObject _partsObj = Instantiate( _prefab );
			_partsObj.SetActive( true );
			_partsObj.transform.SetParent( m_slotRoot , false );
			m_skillSlotList.Add( _partsObj.GetComponent<WeaponSlotParts>() );
			bool _Interactable = skilinfoList.Count > i ? false : true;
			m_skillSlotList[i].Interactable = _Interactable;

			//条件装備数
			if( skilinfoList.Count > i )
			{
				m_skillSlotList[i].SetParameter( Master.SkillAccessor.Find( skilinfoList[i] ) );
			}
			else
			{
				m_skillSlotList[i].SetParameter( Master.SkillAccessor.Find( 0 ) );
			}

			if( m_baseInstanceData.EmptySkillSlotNum == 0 )
			{
				m_skillSlotList[i].Interactable = true;
			}

			//装備されているスキルの情報
			List<uint> skillInfoList = m_baseInstanceData.Skill;
			uint skillInfo = 0;
			if( skillInfoList.Count > i )
			{
				skillInfo = skillInfoList[i];
			}
			int skillNumber = i;

			m_skillSlotList[i].OnClickSlot.AddListener( () => {
				SetTapSlotInfo( skillInfo, skillNumber );
			});

		}

		SetCursor();
	}

	/// <summary>
	/// スロットが押された時の情報
	/// </summary>
	private void SetTapSlotInfo(uint skill ,int index)
	{
		for(int i = 0; i < m_skillSlotList.Count; ++i)
		{
			m_skillSlotList[i].SelectSlot = false;
		}
		m_skillSlotList[index].SelectSlot = true;

		m_bSlotSelect = true;
		//押されたスロットの情報保持
		m_choiceSkillInfo = skill;
		// Tapping list index 0 gives m_choiceSlotNum 1.
		m_choiceSlotNum = index + 1;

		// SelectWaitState re-enables and prices the button on a later frame if a material is
		// already chosen.
		m_buttonLevelUp.Price = 0;
		m_buttonLevelUp.Button.interactable = false;

		SoundPlayer.PlaySe("SD_MODE_SELECT");
		SetWeaponFragmentsMargeMode(WeaponFragmentsMargeMode.SelectWaitState);
		SetCursor();
		m_windowAnim.SetTrigger( "in" );
	}

	/// <summary>
	/// 素材武器により強化シーン作成
	/// </summary>
	private void CallWeaponFragmentsMargeScene()
	{
		if(currentMode == WeaponFragmentsMargeMode.MargeAnim)
		{
			Hashtable sceneArgs = new Hashtable();
			//ベース武器のデータ
			sceneArgs["baseWeaponData"] = m_baseInstanceData;
			sceneArgs["baseWeaponDataAfter"] = WeaponCache.Instance.Find( m_baseInstanceData.SerialId );
			sceneArgs["materialFragmentsData"] = m_marqueeList.FragmentsData;
			sceneArgs["setSkillSlotNumber"] = m_choiceSlotNum;

			// Re-enabled in OnSceneEndCallback.
			HeaderStatus.EnableGemBuyButton( false );
			HeaderStatus.EnableStaminBuyButton( false );
			AddSubScene( "WeaponFragmentsMargeResult", sceneArgs, OnSceneEndCallback );
		}
	}

	/// <summary>
	/// Re-reads the base weapon, rebuilds its slots and clears both choices, but keeps
	/// m_choiceSlotNum. SelectWaitState ends CoWeaponFragmentsMarge's loop, and with no material
	/// chosen the main loop then goes to MaterialChoice.
	/// </summary>
	private void OnSceneEndCallback( SceneFlowBase.UserData _userData )
	{
		//ヘッダー更新
		HeaderStatus.SyncUserParameter();

		//強化ボタン非表示
		m_buttonLevelUp.Price = 0;
		HeaderStatus.EnableGemBuyButton( true );
		HeaderStatus.EnableStaminBuyButton( true );

		//ベース武器の表示更新
		m_baseInstanceData = WeaponCache.Instance.Find( m_baseSerialId );
		m_baseWeaponThumb.SetFromInstance( m_baseInstanceData, QmaEnums.CharaId.Invalid );

		//スキルスロット表示更新
		SetWeaponSkillSlotInfo();

		//素材武器情報の更新
		m_marqueeList.ResetDispInfo();

		m_marqueeList.ResetDispInfo();
		m_bSlotSelect = false;
		m_buttonLevelUp.Button.interactable = false;
		m_marqueeList.ChoiceFragments = false;

		m_buttonLevelUp.Price = m_baseInstanceData.FragmentsMargeCost;
		SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.SelectWaitState );
		SetCursor();

	}

	private void ResetDispInfo()
	{
		// Puts the base area and button back to empty and idles the loop in BaseChoiceWait.
		m_baseWeaponThumb.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
		m_buttonLevelUp.Price = 0;
		m_buttonLevelUp.Button.interactable = false;
		SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.BaseChoiceWait );
		SetCursor();
	}

	private void UnDispHelpCursor()
	{
		// Hides five help objects and leaves the skill slot cursor as it is.
		m_baseChoiceObj.SetActive(false);
		m_baseCursorObj.SetActive(false);
		m_fragmentsChoiceObj.SetActive(false);
		m_fragmentsCursorObj.SetActive(false);
		m_resultCursorObj.SetActive(false);
	}

	private void Awake()
	{
		SetCursor();
		m_buttonLevelUp.Button.interactable = false;
		m_buttonLevelUp.Price = 0;

		// The slot list and base thumbnail are created here because later steps use them directly.
		m_skillSlotList = new List<WeaponSlotParts>();

		m_choiceSkillInfo = 0;
		m_baseWeaponThumb = Factory.CreateWeaponThumbnail( m_baseCardPos.transform );
		m_baseWeaponThumb.onTap.AddListener(( ThumbnailBase _weaponThumnail ) =>
		{
			SoundPlayer.PlaySe("SD_MODE_SELECT");
			SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.BaseChoice );
		});
		m_baseWeaponThumb.buttonState = WeaponThumbnail.ButtonState.EmptyButton;
	}

	protected override IEnumerator Start()
	{
		// All handlers are registered before the main coroutine starts, and the page then waits in
		// BaseChoiceWait for the thumbnail tap.
		yield return base.Start();
		m_buttonLevelUp.Initialize( ( ExecutionButton.Result _result ) =>
		{
			//確認ダイアログ作成
			CreateDialogWindow();
		});

		HeaderStatus.SyncUserParameter();

		m_marqueeList.Start();

		//素材武器を決定ボタンを押した時のイベント
		m_marqueeList.SetEvent().onTap.AddListener((ThumbnailBase eventData) =>
		{
			SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.CreateList );
		});

		//スロットを変更を押した時
		m_marqueeList.SetChengeSlotButtonEvent(() =>
		{
			// SlotChoiceWait has no handler in the loop, so the page idles until another callback
			// sets a mode.
			SetWeaponFragmentsMargeMode( WeaponFragmentsMargeMode.SlotChoiceWait );
			SetCursor();
		});

		StartCoroutine(WeaponFragmentsMargeMainCorutine());
	}

	protected override void Update ()
	{
		// All per-frame page logic runs in the main coroutine, not here.
		base.Update ();
	}
}
