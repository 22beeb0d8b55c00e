/*
 * Turns a Button into a drop-down list. A tap loads a list prefab asynchronously, instantiates it,
 * adds one toggle per label and scrolls so the selected entry is in view. Picking an entry or
 * pressing close plays the out animation, updates the button text, destroys the window after that
 * animation and calls the close callback with the selected index. buttonTapFlg blocks further taps
 * from the start of loading until the window closes or fails to open. A polling coroutine keeps
 * the button non-interactable while there are no labels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameObjectExtensions;

[RequireComponent(typeof(Button))]
public class DropDown : MonoBehaviour
{
	[SerializeField] private string title = string.Empty;
	[SerializeField] private List<string> labels = new List<string>(); //選択肢のラベル
	[SerializeField] private List<Sprite> thumbnails = new List<Sprite>(); 
	[SerializeField] private TextMeshProUGUI buttonText; //ボタンに表示するテキスト
	[SerializeField] private int startLabelIndex; //初期時に表示するラベルのindex
	[SerializeField] private GameObject dropListParent;
	private bool buttonTapFlg;
	private	DropdownList	dropDownWindow;
	private	int			resultIndex;
	private	CloseCallbackDelegate	closeCallBack;
	private	bool		firstBlock;

	//window determinant
	private float windowHight;
	private float contentHight;
	private float itemHight;
	private Button dropdownButton;
	
	/// <summary>
	/// 削除される時に処理を行います
	/// </summary>
	private void OnDestroy () {
		// Stopping a coroutine by name only works for one that was started by that same name, as
		// checkActive is in Start.
		StopCoroutine("checkActive");

		if ( dropDownWindow != null ) {
			// The window may be parented under dropListParent rather than under this object, so it
			// is destroyed explicitly here.
			DestroyObject( dropDownWindow.gameObject );
			dropDownWindow = null;
		}
	}

	/// <summary>
	/// 初期化を行います
	/// </summary>
	private void Start() {
		buttonTapFlg = false;
	
		//初期ラベルを設定
		ChangeIndex(startLabelIndex); 
		//ボタンの設定
		Button button = this.gameObject.GetComponent<Button>();
		button.onClick.AddListener(onClickButton);
		dropdownButton = this.gameObject.GetComponent<Button>();

		StartCoroutine("checkActive");
	}

	private IEnumerator checkActive(){
		while(true){
			// Because this is polled every half second, labels set later through Labels enable or
			// disable the button within that time.
			dropdownButton.interactable = labels.Count > 0;
			yield return new WaitForSeconds(0.5f);
		}
	}

	///ボタンの文字を変更させます
	public void ChangeButtonLabel( int _index){

		if (labels.Count <= 0){
			buttonText.text = "----";
		}

		// An index past the end leaves the current text unchanged.
		if(_index >= labels.Count){
			return;
		}
		if (buttonText == null) {
			return;
		}
		buttonText.text = labels[_index];
	}
	
	/// <summary>
	/// <para>選択中のindexを変更します</para>
	/// </summary>
	/// <param name="_index"></param>
	public void ChangeIndex(int _index){
		// The index is stored even if it has no label yet; it later decides which toggle starts on
		// and where the list scrolls to.
		resultIndex = _index;
		ChangeButtonLabel(resultIndex);
	}
	
	/// <summary>
	/// ボタンを押されたら呼ばれます
	/// </summary>
	private void onClickButton(){
		if ( this.buttonTapFlg == true){
			return;
		}

		SoundPlayer.PlaySe( "SD_QUIZ_GENRE_SELECT");
	
		AbAsyncLoadRequest request = AbUtil.CreateResourceDefaultAsync<GameObject>("SceneData/Common/DropDownList.prefab");
		StartCoroutine("loadCheck", request);

		// The flag is set as soon as loading starts, so a second tap before the prefab arrives is
		// ignored.
		this.buttonTapFlg = true;
	}

	/// <summary>
	/// 展開用のオブジェクトを生成いたします
	/// </summary>
	/// <returns></returns>
	private IEnumerator loadCheck(AbAsyncLoadRequest _request){
		while (!_request.isDone){
			yield return null;
		}

		GameObject dropDown = _request.GetAsset<GameObject>();
		//開くのに失敗したらリターン
		if ( dropDown == null){
			
			// Clears any leftover window and re-enables taps, so the player can try opening the
			// list again.
			if (dropDownWindow != null) {
				DestroyObject(dropDownWindow.gameObject);
			}
			dropDownWindow = null;
			this.buttonTapFlg = false;

			yield break;
		}

		
		GameObject dropWindow = Instantiate(dropDown) as GameObject;
		dropDownWindow = dropWindow.GetComponent<DropdownList>();
		dropWindow.name = dropWindow.transform.name = "DropDownList";


		if ( dropListParent != null ) {
			dropWindow.transform.SetParent( dropListParent.transform, false ) ;
		}

		// The out-animation length is used as the delay before the window is destroyed, so the
		// closing animation has time to play.
		float outAnimationTime = dropDownWindow.GetOutTime();

		//リストの高さ
		RectTransform trasform = dropDownWindow.ScrollView.GetComponent<RectTransform>();
		windowHight = trasform.rect.height;

		//閉じるボタンをタップしたらクローズ
		dropDownWindow.CloseButton.onClick.AddListener(() => {
			SoundPlayer.PlaySe( "SD_NO1");
			close(outAnimationTime);
		});
		_request = null;

		//ラベルが空の場合はデストロイして終了。
		if (labels.Count <= 0){
			DestroyObject(dropDownWindow.gameObject);
			dropDownWindow = null;
			this.buttonTapFlg = false;
			yield break;
		}

		//ドロップメニューの生成
		firstBlock = true;
		makeDropDown(dropDownWindow.NodeBase, outAnimationTime);

		//初期位置の設定
		RectTransform rectTrasform = dropDownWindow.Content.GetComponent<RectTransform>();
		setStartPostion(rectTrasform, this.resultIndex);

		//タイトルの設定
		dropDownWindow.Title.text = title;
	}


	/// <summary>
	/// DropDownListを以下の処理で作成します
	/// -ノードの作成
	/// -ノードにトグルの情報を設定
	/// </summary>
	/// <param name="_nodeBase">ノードの雛形</param>
	/// <param name="_deleteTim">閉じる時の削除までの時間</param>
	private void makeDropDown( GameObject _nodeBase, float _deleteTim ){
		List<Toggle> toggleList = new List<Toggle>();
		// The template node supplies the first toggle, and labels.Count - 1 clones are added
		// beside it under the same parent. For example, three labels give the template plus two
		// clones.
		Toggle node = _nodeBase.FindChild("Toggle").GetComponent<Toggle>();
		toggleList.Add(node);

		//アイテムの大きさを計算
		LayoutElement layout = _nodeBase.GetComponent<LayoutElement>();
		itemHight = layout.minHeight;
		// For example, an item height of 60 with 5 labels gives a content height of 340.
		contentHight = 40 + itemHight * labels.Count;

		for(int i = 0; i < labels.Count - 1; i++){
			GameObject obj =  Instantiate(_nodeBase) as GameObject;
			obj.name = "nodeText";
			obj.transform.name = "nodeText"; 
			obj.transform.SetParent(_nodeBase.transform.parent , false);
			GameObject go = obj.FindChild("Toggle");
			Toggle toggle = go.GetComponent<Toggle>();
			toggleList.Add(toggle);
		}


		
		for(int i = 0; i < toggleList.Count; i++){
			Toggle tog = toggleList[i];
			
			//最初にトグルをON/OFFを決める
			bool isToggleON = (resultIndex == i);
			// isOn is set before the listener is attached, so this initial state does not call
			// onTapToggle.
			tog.isOn = isToggleON;
			
			// A per-iteration copy is needed because the for variable is shared by all lambdas and
			// would otherwise end at its final value.
			int index = i;
			UnityEngine.Events.UnityAction<bool> action 
			= new UnityEngine.Events.UnityAction<bool>(
				(bool value) => 
				{
					onTapToggle(value, index, _deleteTim);
		
				});

			//トグルにイベントを設定
			tog.onValueChanged.AddListener(action);

			//表示ラベルを変更
			tog.gameObject.FindChild("Label").GetComponent<TextMeshProUGUI>().text = labels[i];
			Sprite	s = null;
			// Entries beyond the thumbnail list get a fully transparent thumbnail image.
			if ( thumbnails.Count > i ) {
				s = thumbnails[ i ];
				tog.gameObject.FindChild("Thumbnail").GetComponent<Image>().sprite = s;
			}
			else {
				tog.gameObject.FindChild("Thumbnail").GetComponent<Image>().color = new Color( 0, 0, 0, 0 );
			}
		}
	}	

	/// <summary>
	/// シュルリストの初期位置を決定する
	/// </summary>
	/// <param name="_rectTransform"></param>
	/// <param name="_startIndex"></param>
	private void setStartPostion(RectTransform _rectTransform, int _startIndex){
		// The selected row is centred where possible, then clamped between 0 and the scroll range.
		// With a window height of 300, an item height of 60 and 5 labels (content 340): index 4
		// gives 240 - 150 = 90, which is clamped to the max of 40; index 1 gives -90, which is
		// clamped to 0.
		float posY = 0;
		float half = windowHight * 0.5f;
		float max = contentHight - windowHight;
		if ( max < 0){
			max = 0;
		}
		float target = _startIndex * itemHight;
		posY = target - half;
		if(posY < 0){
			posY = 0;
		}
		if(posY > max){
			posY = max;
		}
		
		_rectTransform.localPosition = new Vector3(0, posY, 0);
	}

	private void onTapToggle(bool _flg, int _index, float _deleteTime){
		if(firstBlock)
		{
			if(resultIndex == _index){
				firstBlock = false;
			}
		}
		// Calls that switch a toggle off are ignored. Only a toggle turning on selects its index
		// and closes the window.
		if(!_flg)
			return;
		SoundPlayer.PlaySe( "SD_QUIZ_GENRE_SELECT");
		this.resultIndex = _index;
		close(_deleteTime);
	}

	/// <summary>
	/// windowを閉じる
	/// </summary>
	private void close(float _deleteTime){
		dropDownWindow.Animator.SetBool("out", true);

		ChangeButtonLabel(this.resultIndex);
		
		DestroyObject(dropDownWindow.gameObject, _deleteTime);
		// The reference is cleared at once while the object lives on until the delay ends, so
		// OnDestroy and later closes do not touch it again.
		dropDownWindow = null;

		if (closeCallBack != null) {
			// A static callback has a null Target. For an instance callback, UnityEngine.Object
			// equality reports a destroyed object as equal to null, so callbacks on destroyed
			// objects are skipped.
			if ( closeCallBack.Target == null || !closeCallBack.Target.Equals(null) ) {
				closeCallBack( resultIndex );
			}
		}

		this.buttonTapFlg = false;
	}
	
	///外部パラメータ用アクセサー
	public int StartLabelIndex
	{
		set {
			// startLabelIndex is read only in Start, so setting it afterwards does not change the
			// displayed label.
			startLabelIndex = value;
		}
		get {
			return startLabelIndex;
		}
	}

	public List<string> Labels
	{
		set {
			// The list is kept by reference. The button text is not refreshed until ChangeIndex is
			// called or the window closes.
			labels = value;
		}
		get {
			return labels;
		}
	}

	public List<Sprite> Thumbnails{
		set{
			thumbnails = value;
		}
		get{
			return thumbnails;
		}
	}

	/// <summary>
	/// CloseCallByDelegeteダイアログでプレイヤーが選択する時にコールバックされるデリゲート
	/// </summary>
	public delegate void CloseCallbackDelegate(int index);

	/// <summary>
	/// プレイヤーが選択した後に呼ばれるコールバックを設定(データ用)
	/// </summary>
	public CloseCallbackDelegate CloseCallBack {
		set {
			closeCallBack = value;
		}
		get {
			return closeCallBack;
		}
	}

}
