using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class JunbannateChoice : MonoBehaviour
{
	public QMAToggle	ChoiceToggle;			// 選択肢トグル本体
	public GameObject	ToggleObject;			// アニメーション制御用 のゲームオブジェクト
	public Text			ToggleText;				// 選択肢テキストオブジェクト(TMP使用禁止)
	public Text			ToggleNumber;			// 選択順序テキストオブジェクト
	public Text			ToggleDispCorrectID;	// 正解順序番号テキスト

	/// <summary>
	/// Client-side order of this toggle; it is set from outside and not derived from the scene.
	/// </summary>
	int ToggleIndex;								// クライアント側トグルインデックス

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

    //--------------------------------------------------------
    /// <summary>
    /// クライアント側トグル番号の設定
    /// </summary>
    public void SetToggleIndex(int index)
	{
		ToggleIndex = index;
	}
	//--------------------------------------------------------
	/// <summary>
	/// クライアント側トグル番号の取得
	/// </summary>
	public int GetToggleIndex()
	{
		return ( ToggleIndex );
	}
	//--------------------------------------------------------
	/// <summary>
	/// トグルが選択されているかの取得
	/// </summary>
	public bool IsOnToggle()
	{
		return ( ChoiceToggle.isOn );
	}
	//--------------------------------------------------------
	/// <summary>
	/// トグルの選択状態の設定
	/// </summary>
	public void ChangeToggleState( bool bIsOn )
	{
		ChoiceToggle.isOn = bIsOn;
	}
	//--------------------------------------------------------
	/// <summary>
	/// 正解状態の設定
	/// </summary>
	public void SetAnimator( bool bCorrect, string correctID )
	{
		// The correct-order number is shown only for a wrong answer; a correct answer hides it.
		if( bCorrect == true )
		{
			ToggleDispCorrectID.enabled = false;
			ToggleObject.GetComponent<Animator>().SetTrigger("correct");
		}
		else
		{
			ToggleDispCorrectID.enabled = true;				// 不正解の時だけ表示する
			ToggleDispCorrectID.text	= correctID;
			ToggleObject.GetComponent<Animator>().SetTrigger("wrong");
		}
	}

}
