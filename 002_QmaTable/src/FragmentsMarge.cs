/*
 * Runs a screen where the user picks one base fragment and one or more material fragments,
 * confirms in a dialog, sends a composite request and then shows a result sub-scene. An endless
 * coroutine started in Start polls currentMode each frame, and window callbacks, the OnLevelUP
 * button and dialog buttons change that mode. The usual path is ChoiceWait, then MargeWait from
 * SetMaterial, then MargeDecidedWait from CreateDialogWindow, then MargeAnim from the dialog's Yes
 * button. OnSceneEndCallback returns the screen to ChoiceWait after the result scene. Awake must
 * create the material lists before any callback uses them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FragmentsMarge : MyPageSceneBase
{
	/// <summary>
	/// Top-level mode read by FragmentsMargeMainCorutine; ChoiceWait and MargeWait do nothing
	/// there, and the other two run a sub-coroutine that loops while its mode stays current.
	/// </summary>
	public enum FragmentsMargeMode
	{
		ChoiceWait = 0,
		MargeWait,
		MargeDecidedWait,
		MargeAnim,
	}

	/// <summary>
	/// Steps of CoFragmentsMarge; a failed request goes straight from APIWait to AnimWait without
	/// opening the result scene.
	/// </summary>
	public enum MargeState
	{
		Wait = 0,
		APICall,
		APIWait,
		AnimIn,
		AnimWait,
	}

	/// <summary>
	/// Steps of CoFragmentsMargeWait; Decided and Cancel are set only by the dialog's button
	/// callbacks.
	/// </summary>
	public enum MargeWaiteState
	{
		Wait = 0,
		CreateDialog,
		DecidedWait,
		Decided,
		Cancel,
	}

	[SerializeField]
	[ObjNullChecker.NotNull]
	private FragmentsSelectWindow m_baseFragmentsWindow = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private FragmentsSelectWindow m_materialFragmentsWindow = null;

	[SerializeField]
	[ObjNullChecker.NotNull]
	private FragmentsMargeWindow m_fragmentsMargeWindow = null;
	
	[SerializeField]
	[ObjNullChecker.NotNull]
	private GameObject m_cursor	= null;

	private ulong m_baseFragmentsSerialID;
	private QmaFragmentsData m_baseFragmentsData;
	/// <summary>
	/// Filled in parallel by SetMaterial, so index i of the data list is the cache entry for serial
	/// ID i.
	/// </summary>
	private List<ulong> m_materialFragmentsSerialID;
	private List<QmaFragmentsData> m_materialFragmentsData;

	/// <summary>
	/// m_bRequestWait is set before the request and cleared by ApiCallbackFragmentsMarge, and
	/// APIWait polls it; m_bRequestSuccess becomes true only for a non-error response that holds
	/// both cost and is_great.
	/// </summary>
	private bool m_bRequestWait;
	private bool m_bRequestSuccess;
	private bool m_bMargeGreat;

	/// <summary>
	/// CreateDialogWindow sets m_dialog and m_bdialog, and CoFragmentsMargeWait adds buttons only
	/// once m_bdialog is true; m_bCheckBox records whether any warning was added.
	/// </summary>
	private Dialog			m_dialog	= null;
	private bool 			m_bdialog	= false;
	private bool			m_bCheckBox;

	#region プロパティ

	//モード設定
	public FragmentsMargeMode MargeMode
	{
		// Write-only; code inside the class reads currentMode directly.
		set
		{
			SetFragmentsMargeMode(value);
		}
	}

	#endregion
	
	#region プライベート変数

	private FragmentsMargeMode currentMode;

	#endregion



	#region private/protected メソッド

	private void SetFragmentsMargeMode(FragmentsMargeMode mode)
	{
		currentMode = mode;
	}

	/// <summary>
	/// Each yield on StartCoroutine holds this loop until the sub-coroutine ends, which happens
	/// once currentMode leaves that sub-coroutine's mode.
	/// </summary>
	private IEnumerator FragmentsMargeMainCorutine()
	{		
		while(true)
		{
			switch(currentMode)
			{
				//各選択待ち
				case FragmentsMargeMode.ChoiceWait:
					break;
				case FragmentsMargeMode.MargeWait:
					break;
				case FragmentsMargeMode.MargeDecidedWait:
					yield return StartCoroutine( CoFragmentsMargeWait() );
					break;
				//合成アニメ
				case FragmentsMargeMode.MargeAnim:
					yield return StartCoroutine(CoFragmentsMarge());
					break;
			}
			yield return null;
		}
	}

	private IEnumerator CoFragmentsMargeWait(){

		// Starting in CreateDialog lets buttons be added on the first frame that m_bdialog is
		// true.
		MargeWaiteState	state	= MargeWaiteState.CreateDialog;

		while( currentMode == FragmentsMargeMode.MargeDecidedWait ){
			switch(state){
				case MargeWaiteState.Wait:
					break;

				case MargeWaiteState.CreateDialog:
				{
					if(m_bdialog){
						// No and Yes are added once, after which DecidedWait idles until a button
						// callback moves the state on.
						m_dialog.AddButton(Dialog.Button.No, () => { state = MargeWaiteState.Cancel; }, true);
						if(m_bCheckBox){
							var okList	= new List<UnityEngine.UI.Button>();
							okList.Add(m_dialog.AddButton(Dialog.Button.Yes, () => { state = MargeWaiteState.Decided; }, true));
							// When any warning was shown, the Yes button is put in a list and
							// passed to SetActiveCheckBox with the DIALOG_YES text.
							m_dialog.SetActiveCheckBox(okList, Master.StringAccessor.Get("DIALOG_YES"));
						}else{
							m_dialog.AddButton(Dialog.Button.Yes, () => { state = MargeWaiteState.Decided; }, true);
						}
						state = MargeWaiteState.DecidedWait;
					}
					break;
				}

				case MargeWaiteState.DecidedWait:
					break;
				
				case MargeWaiteState.Decided:
				{
					// The mode change ends this while loop after the yield, so the main coroutine
					// moves on to CoFragmentsMarge; clearing m_bdialog stops buttons being added
					// again.
					SetFragmentsMargeMode(FragmentsMargeMode.MargeAnim);
					m_bdialog	= false;
					state		= MargeWaiteState.CreateDialog;
					break;
				}

				case MargeWaiteState.Cancel:
				{
					// The mode stays MargeDecidedWait, so this loop keeps idling in CreateDialog
					// until CreateDialogWindow sets m_bdialog again.
					m_bdialog	= false;
					state		= MargeWaiteState.CreateDialog;
					break;
				}
			}

			yield return null;
		}
		
		yield return null;
	}
	
	//レベルが1より高いものが、素材に含まれているのをチェックする
	private bool CheckWeaponLevel(){

		// True once any material has Level above 1, for example levels {1, 1, 3}; an empty list
		// gives false.
		bool bLevelCheck = false;
		for(int i = 0 ; i < m_materialFragmentsData.Count ; i++ ){
			if(1 < m_materialFragmentsData[i].Level ){
				bLevelCheck = true;
				break;
			}
		}

		return bLevelCheck;
	}

	//限界突破しているものが、素材に含まれているかチェック
	private bool CheckLimitBreak(){
		
		// True once any material has a Rank above 0.
		bool bLimitBreak = false;
		for(int i = 0 ; i < m_materialFragmentsData.Count ; i++ ){
			if(0 < m_materialFragmentsData[i].Rank ){
				bLimitBreak = true;
				break;
			}
		}
		
		return bLimitBreak;
	}

	//レアが２以上の素材があるかチェック
	private bool CheckRarity(){
		
		// True once any material's rarity, taken as an int, is above 1, for example 2.
		bool bRare = false;
		for(int i = 0 ; i < m_materialFragmentsData.Count ; i++ ){
			if( 1 < (int)m_materialFragmentsData[i].Detail.rarity ){
				bRare = true;
				break;
			}
		}
		
		return bRare;
	}

	//同じ武器の素材があるかチェック
	private bool CheckSameFragments(){
		
		// Reads m_baseFragmentsData.Detail, so a base must already be selected.
		bool bSameFragments = false;
		for(int i = 0 ; i < m_materialFragmentsData.Count ; i++ ){
			if(m_materialFragmentsData[i].Detail.fragments_id == m_baseFragmentsData.Detail.fragments_id){
				bSameFragments = true;
				break;
			}
		}
		
		return bSameFragments;
	}

	//最大レベルを超える状況かどうか
	private bool CheckBaseFragmentsLevel(){

		bool bMaxLvCheck = false;
		// Only an exact match counts, for example an after-merge level of 30 when LevelMax is 30.
		if( m_fragmentsMargeWindow.GetMargeAfterLevel == m_baseFragmentsData.LevelMax){
			bMaxLvCheck = true;
		}

		return bMaxLvCheck;
	}



	private void CreateDialogWindow(){
		
		// All five checks run every time, and their warnings are joined in a fixed order ahead of
		// the closing question, for example a rare material of the same fragment gives
		// SELL_RARE_FRAGMENTS, then FRAGMENTS_MARGE_ALERT_LIMITBREAK, then the question.
		bool bCheckWeaponLevel = CheckWeaponLevel();
		bool bCheckLimitBreak = CheckLimitBreak();
		bool bCheckRare	= CheckRarity();
		bool bCheckSame = CheckSameFragments();
		bool bCheckMargeMAxLv = CheckBaseFragmentsLevel();

		m_dialog = DialogManager.Instance.Create();
		m_dialog.SetTitle(Dialog.Title.Confirm);

		string StrMessage = string.Empty;

		if( bCheckWeaponLevel ||
			bCheckLimitBreak ||
			bCheckRare ||
			bCheckSame ||
			bCheckMargeMAxLv)
		{

			if( bCheckWeaponLevel )	StrMessage 	+= Master.StringAccessor.Get("SELL_LEVEL_FRAGMENTS");
			if( bCheckLimitBreak )	StrMessage 	+= Master.StringAccessor.Get("SELL_LIMITBREAK_FRAGMENTS");	
			if( bCheckRare )		StrMessage 	+= Master.StringAccessor.Get("SELL_RARE_FRAGMENTS");
			if( bCheckSame )		StrMessage 	+= Master.StringAccessor.Get("FRAGMENTS_MARGE_ALERT_LIMITBREAK");
			if( bCheckMargeMAxLv )	StrMessage 	+= Master.StringAccessor.Get("FRAGMENTS_MERGE_ALERT_LEVEL_MAX");

			m_bCheckBox = true;

		}else{
			
			m_bCheckBox = false;
		}

		StrMessage += "合成します。よろしいですか？\n";

		m_dialog.SetMessage(StrMessage);
		m_bdialog = true;

		// Entering MargeDecidedWait together with m_bdialog = true lets CoFragmentsMargeWait add
		// the buttons on its next pass.
		SetFragmentsMargeMode(FragmentsMargeMode.MargeDecidedWait);
	}

	//合成アニメ
	private IEnumerator CoFragmentsMarge()
	{
		MargeState state = MargeState.Wait;		

		while(currentMode == FragmentsMargeMode.MargeAnim)
		{
			switch(state)
			{
				case MargeState.Wait:
					// With no base or no materials the mode returns to ChoiceWait, which also ends
					// this loop.
					if( m_baseFragmentsData != null && m_materialFragmentsData.Count != 0)
						state = MargeState.APICall;
					else
						SetFragmentsMargeMode(FragmentsMargeMode.ChoiceWait);
					break;
		
				case MargeState.APICall:
					m_bRequestWait = true;
					// The third argument is passed as an empty uint list, and
					// ApiCallbackFragmentsMarge handles the reply.
					GameRequest.Fragments.Composite(m_baseFragmentsSerialID, m_materialFragmentsSerialID, new List<uint>(), ApiCallbackFragmentsMarge, null, null);
					state = MargeState.APIWait;
					break;
				
				case MargeState.APIWait:
					// Nothing happens until the callback clears m_bRequestWait.
					if (m_bRequestWait==false)
					{
						if (m_bRequestSuccess)
							state = MargeState.AnimIn;
						else
							state = MargeState.AnimWait;
					}
					break;

				// The sub-scene starts once, and AnimWait then idles until OnSceneEndCallback sets
				// ChoiceWait.
				case MargeState.AnimIn:
				//合成アニメ
					CallFragmentsMargeScene();
					state = MargeState.AnimWait;
					break;
				
				case MargeState.AnimWait:
					break;
			}
				
			yield return null;
		}

		yield return null;
	}
	
	private void ApiCallbackFragmentsMarge(RequestParameter _parameter)
	{
		// The wait flag is cleared first so APIWait moves on on every path, including errors,
		// where only an OK error dialog is shown.
		m_bRequestWait = false;
		m_bRequestSuccess = false;

		//エラー表示
		if (QmaRequest.IsErrorResponse(_parameter))
		{
			string errorCode = QmaRequest.GetErrorCode(_parameter);
			string errorMsg = QmaRequest.GetErrorMessage(_parameter);
			Dialog dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
			dialog.AddButtonSetOK();
			return;
		}

		var cost = Utils.FindDictionaryValueNested(_parameter.Response, "result/composite_info/cost", false);
		var is_great = Utils.FindDictionaryValueNested(_parameter.Response, "result/composite_info/is_great", false);

		// Both fields must be present; cost is read only for this check.
		if (null == cost || null == is_great)
			return;
		
		// Stored for the result scene as "margeGreat".
		m_bMargeGreat = System.Convert.ToBoolean(is_great);

		m_bRequestSuccess = true;
	}

	//合成アニメ
	private void CallFragmentsMargeScene()
	{
		if(currentMode == FragmentsMargeMode.MargeAnim)
		{

			Hashtable args = new Hashtable();
			args["baseFragmentsData"] = m_baseFragmentsData;
			// A fresh cache lookup by serial ID, while "baseFragmentsData" passes the object
			// captured when the base was selected.
			args["baseFragmentsDataAfter"] = ResponseCacheBase<FragmentsCache>.Instance.Find(m_baseFragmentsSerialID);
			args["materialFragmentsData"] = m_materialFragmentsData;
			args["margeGreat"] = m_bMargeGreat;

			// Header buy buttons stay off while the result scene runs, and OnSceneEndCallback
			// turns them back on.
			HeaderStatus.EnableGemBuyButton(false);
			HeaderStatus.EnableStaminBuyButton(false);
			AddSubScene("FragmentsMargeResult", args, OnSceneEndCallback);
		}
	}
	
	private void OnSceneEndCallback(SceneFlowBase.UserData _userData)
	{
		// Reloads the base from the cache, clears the materials, then keeps the base only if it
		// can still level up.
		m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_baseFragmentsSerialID);
		m_fragmentsMargeWindow.SetBaseFragmentsData(m_baseFragmentsData);
		
		m_materialFragmentsWindow.RemoveFragmentsWithCheckMaterialWindow();
		m_cursor.SetActive(false);

		var fragmentsLimitBreakMaster = Master.FragmentsLimitBreakAccessor.Find((uint)m_baseFragmentsData.Detail.rarity, (uint)m_baseFragmentsData.Rank);
	
		HeaderStatus.SyncUserParameter();
		HeaderStatus.EnableGemBuyButton(true);
		HeaderStatus.EnableStaminBuyButton(true);

		// The cap comes from the limit-break master for the base's rarity and Rank; for example,
		// when that max_level is 40 and the base is now level 40, the base is cleared and focus
		// returns to the base window.
		if(m_baseFragmentsData.Level != fragmentsLimitBreakMaster.max_level)
		{			
			m_fragmentsMargeWindow.ClearSozai();

			m_materialFragmentsWindow.isFocus = true;
			SetFragmentsMargeMode(FragmentsMargeMode.ChoiceWait);
		}else{

			//合成素材もクリア
			m_baseFragmentsData = null;
			m_baseFragmentsWindow.RemoveFragments();
			m_fragmentsMargeWindow.SetBaseFragmentsData(m_baseFragmentsData);

			m_baseFragmentsWindow.isFocus = true;
			m_materialFragmentsWindow.isFocus = false;

			m_fragmentsMargeWindow.ClearAll();

			SetFragmentsMargeMode(FragmentsMargeMode.ChoiceWait);
		}
	}


	private void Awake()
	{
		// These lists are created here, before Start wires the callbacks that fill and clear them.
		m_materialFragmentsSerialID	= new List<ulong>();
		m_materialFragmentsData		= new List<QmaFragmentsData>();

		m_cursor.SetActive(false);
	}


	protected override IEnumerator Start()
	{
		m_baseFragmentsWindow.otherWindow = m_materialFragmentsWindow;
		m_baseFragmentsWindow.SetStackScene(this);
		m_baseFragmentsWindow.selectCallback = () =>
		{
			// Picking a different base clears the materials, since the same-fragment and level
			// checks depend on the base.
			if(m_baseFragmentsSerialID != m_baseFragmentsWindow.selectSerialId)
				m_materialFragmentsWindow.RemoveFragmentsWithCheckMaterialWindow();

			m_baseFragmentsSerialID = m_baseFragmentsWindow.selectSerialId;
			m_baseFragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_baseFragmentsSerialID);
			m_fragmentsMargeWindow.SetBaseFragmentsData(m_baseFragmentsData);
		};
		m_baseFragmentsWindow.removeCallback = () =>
		{
			m_baseFragmentsData = null;
			m_fragmentsMargeWindow.SetBaseFragmentsData(m_baseFragmentsData);
		};
		
		
		m_materialFragmentsWindow.otherWindow = m_baseFragmentsWindow;
		m_materialFragmentsWindow.SetStackScene(this);
		m_materialFragmentsWindow.selectCallback = () =>
		{
			SetMaterial();
		};
		m_materialFragmentsWindow.removeCallback = () =>
		{
			// Both material lists are cleared together so their indices stay aligned, and focus
			// goes back to the material window.
			m_materialFragmentsSerialID.Clear();
			m_materialFragmentsData.Clear();

			m_cursor.SetActive(false);

			m_baseFragmentsWindow.isFocus = false;
			m_materialFragmentsWindow.isFocus = true;

			m_fragmentsMargeWindow.ClearSozai();
		};

		//初期設定
		m_baseFragmentsWindow.isFocus = true;

		
		// The merge window's OnLevelUP button only opens the confirmation dialog; the request
		// waits for Yes.
		m_fragmentsMargeWindow.OnLevelUP.Initialize((ExecutionButton.Result _result) => 
		{
			CreateDialogWindow();
		});	

		//シーンの初期化
		SetFragmentsMargeMode(FragmentsMargeMode.ChoiceWait);	

		HeaderStatus.SyncUserParameter();		
		m_fragmentsMargeWindow.SetUserMagica(ResponseCacheBase<UserDataCache>.Instance.Get().Magica);

		// Started once here; it polls currentMode every frame while this object runs coroutines.
		StartCoroutine(FragmentsMargeMainCorutine());

		return base.Start();
	}

	private void SetMaterial()
	{
		// A non-empty selection shows the cursor and enters MargeWait, and an empty one returns to
		// ChoiceWait with the material window focused.
		if(m_materialFragmentsWindow.selectSerialIds.Count != 0)
		{
			//各リストに押されたIDを格納
			m_materialFragmentsSerialID = m_materialFragmentsWindow.selectSerialIds;
			for(var i = 0; i < m_materialFragmentsSerialID.Count; i++)
			{
				// Each selected ID is looked up in FragmentsCache and appended, in the same order
				// as the IDs.
				m_materialFragmentsData.Add(ResponseCacheBase<FragmentsCache>.Instance.Find(m_materialFragmentsSerialID[i]));
			}

			m_materialFragmentsWindow.isFocus = false;

			m_fragmentsMargeWindow.SetMaterialFragmentsList(m_materialFragmentsData);
			m_cursor.SetActive(true);

			SetFragmentsMargeMode(FragmentsMargeMode.MargeWait);
		}else{
			m_materialFragmentsWindow.isFocus = true;
			m_cursor.SetActive(false);

			SetFragmentsMargeMode(FragmentsMargeMode.ChoiceWait);
		}
	}
	
	#endregion
}
