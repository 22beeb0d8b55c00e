using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Item menu for the quiz screen. It holds the remaining count and a used-this-question flag for
/// each of the four items, and wires the Yes callbacks supplied by the caller onto the item
/// buttons.
/// </summary>
public class QuizItemII : MonoBehaviour
{
    /// <summary>
    /// アイテムメニューボタン
    /// </summary>
    public GameObject objSlideButton;

    /// <summary>
    /// アニメーション処理を含む親オブジェクト
    /// </summary>
    public GameObject objAnimRoot;

    /// <summary>
    /// アイテムメニューボタン
    /// </summary>
    public Toggle tglMenuButton;

    /// <summary>
    /// 絶体解凍機出現ボタン
    /// </summary>
    public Button btnZettaikaito;

    /// <summary>
    /// 時間延長出現ボタン
    /// </summary>
    public Button btnJikanencho;

    /// <summary>
    /// 解答表現ボタン
    /// </summary>
    public Button btnLorvivel;

    /// <summary>
    /// HP回復ボタン
    /// </summary>
    public Button btnHpkaifuku;

    /// <summary>
    /// 絶体解凍機残数
    /// </summary>
	public Text textCurZettaikaitoNum;

    /// <summary>
    /// 時間延長残数
    /// </summary>
	public Text textCurJikanenchoNum;

    /// <summary>
    /// 解答表現残数
    /// </summary>
	public Text textCurLorvivelNum;

    /// <summary>
    /// HP回復残数
    /// </summary>
	public Text textCurHpkaifukuNum;

    /// <summary>
    ///　絶体解凍機の残数
    /// </summary>
    private uint iCurZettaikaitoNum;
    /// <summary>
    /// 時間延長の残数
    /// </summary>
    private uint iCurJikanenchoNum;
    /// <summary>
    /// 解答表現の残数
    /// </summary>
    private uint iCurLorvivelNum;
    /// <summary>
    /// HP回復の残数
    /// </summary>
    private uint iCurHpkaifukuNum;

    /// <summary>
    /// 絶体解凍が使用されたかどうか
    /// </summary>
    private bool bUsedZettaikaito;
    /// <summary>
    /// 時間延長が使用されたかどうか
    /// </summary>
    private bool bUsedJikanencho;
    /// <summary>
    /// 解答表現が使用されたかどうか
    /// </summary>
    private bool bUsedLorvivel;
    /// <summary>
    /// HP回復が使用されたかどうか
    /// </summary>
    private bool bUsedHpkaifuku;

    /// <summary>
    /// QMAFlickコンポーネント
    /// </summary>
    private QMAFlick buttonFlick;

    /// <summary>
    /// ボタンのアニメーションを切り替えるかを格納
    /// </summary>
    private bool bChangeButtonAnime = false;

    /// <summary>
    /// ボタンタッチ判定
    /// </summary>
    private bool bTouchButton = false;

    #region プロパティ

    /// <summary>
    /// 絶体解凍機が使用されたかどうかを返す
    /// </summary>
    /// <returns>返却値：</returns>
    public bool usedZettaikaito
    {
        get { return bUsedZettaikaito; }
    }

    /// <summary>
    /// 時間延長が使用されたかどうかを返す
    /// </summary>
    /// <returns>返却値：</returns>
    public bool usedJikanencho
    {
        get { return bUsedJikanencho; }
    }

    /// <summary>
    /// 解答表現が使用されたかどうかを返す
    /// </summary>
    /// <returns>返却値：</returns>
    public bool usedLorvivel
    {
        get { return bUsedLorvivel; }
    }

    /// <summary>
    /// HP回復が使用されたかどうかを返す
    /// </summary>
    /// <returns>返却値：</returns>
    public bool usedHpkaifuku
    {
        get { return bUsedHpkaifuku; }
    }

    #endregion

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Start()
    {
        // The flick component must sit on the same object as the menu toggle. A left flick opens
        // the menu and a right flick closes it, alongside normal taps.
        buttonFlick = tglMenuButton.GetComponent<QMAFlick>();
        buttonFlick.onFlickLeft.AddListener(SetButtonInOn);
        buttonFlick.onFlickRight.AddListener(ResetToggleState);
        // Every toggle change, whether from a tap, a flick or ResetToggleState, goes through here,
        // so opening or closing always tries to play a sound.
        tglMenuButton.onValueChanged.AddListener(delegate (bool bLock)
        {
            PlayItemSE(bLock);
        });
    }

    /// <summary>
    /// アイテムのSEを再生する
    /// </summary>
    /// <param name="bPush"></param>
    private void PlayItemSE(bool bPush)
    {
        // Opening always plays the open sound. Closing plays its sound only when no item was used,
        // because each Yes handler already plays its own effect sound before closing.
        if (bPush)
        {
            SoundPlayer.PlaySe("SD_TEACHER1");
        }
        else
        {
            if (!usedZettaikaito &&
                !usedJikanencho &&
                !usedLorvivel &&
                !usedHpkaifuku)
            {
                SoundPlayer.PlaySe("SD_TEACHER2");
            }
        }
    }

    /// <summary>
    /// オブジェクトのアクティブ変更
    /// </summary>
    public void SetActiveMenuButton(bool is_active)
    {
        // Calls SetActive only on a real change, so repeated calls with the same value leave the
        // object untouched.
        if(objSlideButton.activeSelf != is_active)
        {
            objSlideButton.SetActive(is_active);
        }
    }

    /// <summary>
    /// オブジェクトのインタラクト変更
    /// </summary>
    public void SetInteractableMenuButton(bool is_interactable)
    {
        // Writes interactable only on a real change, so repeated calls cost nothing.
        if(tglMenuButton.interactable != is_interactable)
        {
            tglMenuButton.interactable = is_interactable;
        }
    }


    /// <summary>
    /// Yesボタン追加
    /// </summary>
    /// <param name="Zettaikaito">追加関数</param>
    /// <param name="Jikanencho">追加関数</param>
    /// <param name="Lorvivel">追加関数</param>
    /// <param name="Hpkaifuku">追加関数</param>
    public void SetYesButton(UnityAction Zettaikaito, UnityAction Jikanencho, UnityAction Lorvivel, UnityAction Hpkaifuku)
    {
        // All four buttons are wired in one call. A null action for the last two items disables
        // that button instead of wiring it.
        SetZettaikaitoYesButton(Zettaikaito);
        SetJikanenchoYesButton(Jikanencho);
        SetLorvivelYesButton(Lorvivel);
        SetHpkaifukuYesButton(Hpkaifuku);
    }


    /// <summary>
    /// Yesボタン追加
    /// </summary>
    /// <param name="Zettaikaito">追加関数</param>
    public void SetZettaikaitoYesButton(UnityAction Zettaikaito)
    {
        // Listeners are added, never replaced, so calling this twice makes one click run the
        // action twice.
        btnZettaikaito.onClick.AddListener(Zettaikaito);
    }

    /// <summary>
    /// Yesボタン追加
    /// </summary>
    /// <param name="Jikanencho">追加関数</param>
    public void SetJikanenchoYesButton(UnityAction Jikanencho)
    {
        btnJikanencho.onClick.AddListener(Jikanencho);
    }

    /// <summary>
    /// Yesボタン追加
    /// </summary>
    /// <param name="Lorvivel">追加関数</param>
    public void SetLorvivelYesButton(UnityAction Lorvivel)
    {
        // A null action means this item is not offered for the current question, so the button is
        // greyed out rather than left clickable with no effect.
        if(Lorvivel == null)
        {
            btnLorvivel.interactable = false;
            return;
        }

        btnLorvivel.onClick.AddListener(Lorvivel);
    }

    /// <summary>
    /// Yesボタン追加
    /// </summary>
    /// <param name="Hpkaifuku">追加関数</param>
    public void SetHpkaifukuYesButton(UnityAction Hpkaifuku)
    {
        // Same rule as the answer item: a null action disables the button.
        if (Hpkaifuku == null)
        {
            btnHpkaifuku.interactable = false;
            return;
        }

        btnHpkaifuku.onClick.AddListener(Hpkaifuku);
    }

    /// <summary>
    /// エフェクトの初期設定
    /// </summary>
    private void SetEffectGroups(int num)
    {    
    }

    /// <summary>
    /// EffectMagicCircle再生
    /// </summary>
    /// <param name="position"></param>
    public void PlayEffect(Vector3 position)
    {
    }

    /// <summary>
    /// 文字位置に関係なくEffectMagicCircle再生
    /// </summary>
    /// <param name="position"></param>
    public void PlayEffectPos(Vector3 position)
    {
    }

    /// <summary>
    /// 各アイテムの残数をセットする
    /// </summary>
    /// <param name="zettaikaito_num">絶体解凍機の残数</param>
    /// <param name="jikanencho_num">時間延長の残数</param>
    /// <param name="lorvivel_num">解答表現の残数</param>
    /// <param name="hpkaifuku_num">HP回復の残数</param>
    /// <returns>返却値：void</returns>
    public void SetQuizItemNum(uint zettaikaito_num, uint jikanencho_num, uint lorvivel_num, uint hpkaifuku_num)
    {
        //絶対解凍機
        iCurZettaikaitoNum = zettaikaito_num;
        // The count is shown as "x" plus the number, for example 3 shows as "x3".
        textCurZettaikaitoNum.text = "x" + iCurZettaikaitoNum.ToString();
        // With an unsigned count, this test is true only at exactly zero. It only disables the
        // button and never re-enables it, so a button greyed out earlier stays greyed out after a
        // later non-zero count.
        if (iCurZettaikaitoNum <= 0)
        {
            btnZettaikaito.interactable = false;
        }

        //時間延長
        iCurJikanenchoNum = jikanencho_num;
        textCurJikanenchoNum.text = "x" + iCurJikanenchoNum.ToString();
        if (iCurJikanenchoNum <= 0)
        {
            btnJikanencho.interactable = false;
        }

        //解答表現
        iCurLorvivelNum = lorvivel_num;
        textCurLorvivelNum.text = "x" + iCurLorvivelNum.ToString();
        if (iCurLorvivelNum <= 0)
        {
            btnLorvivel.interactable = false;
        }

        //HP回復
        iCurHpkaifukuNum = hpkaifuku_num;
        textCurHpkaifukuNum.text = "x" + iCurHpkaifukuNum.ToString();
        if (iCurHpkaifukuNum <= 0)
        {
            btnHpkaifuku.interactable = false;
        }
    }

    /// <summary>
    /// アイテムメニューボタンを押した時の処理に切り替える
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushMenuBtn()
    { 
    }

    /// <summary>
    /// 閉じるボタンを押した時の処理
    /// </summary>
    public void PushCloseBtn()
    {

    }

    /// <summary>
    /// 絶体解凍機ボタンを押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushZettaikaitoBtn()
    {
        // Opening one item's confirmation first runs the No handlers of the other three items.
        PushJikanenchoNoBtn();

        PushLorvivelNoBtn();

        PushHpkaifukuNoBtn();
    }

    /// <summary>
    /// 絶体解凍機の「はい」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushZettaikaitoYesBtn()
    {
        // The used flag is set before the sound and close. It also stops the generic close sound
        // in PlayItemSE for the rest of the question.
        bUsedZettaikaito = true;
        iCurZettaikaitoNum -= 1;
        textCurZettaikaitoNum.text = "x" + iCurZettaikaitoNum.ToString();
        // Each item can be used at most once per question: the button is disabled right after use,
        // whatever count is left.
        btnZettaikaito.interactable = false;
        SoundPlayer.PlaySe("SD_DAN_FLASH");
        PushCloseBtn();
    }

    /// <summary>
    /// 絶体解凍機の「いいえ」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushZettaikaitoNoBtn()
    {

    }

    /// <summary>
    /// 時間延長ボタンを押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushJikanenchoBtn()
    {
        PushZettaikaitoNoBtn();

        PushLorvivelNoBtn();

        PushHpkaifukuNoBtn();
    }

    /// <summary>
    /// 時間延長の「はい」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushJikanenchoYesBtn()
    {
        bUsedJikanencho = true;
        iCurJikanenchoNum -= 1;
        textCurJikanenchoNum.text = "x" + iCurJikanenchoNum.ToString();
        btnJikanencho.interactable = false;
        SoundPlayer.PlaySe("SD_DAN_FLASH");
        PushCloseBtn();
    }

    /// <summary>
    /// 時間延長の「いいえ」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushJikanenchoNoBtn()
    {

    }

    /// <summary>
    /// 解答表現ボタンを押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushLorvivelBtn()
    {
        PushZettaikaitoNoBtn();

        PushJikanenchoNoBtn();

        PushHpkaifukuNoBtn();
    }

    /// <summary>
    /// 解答表現の「はい」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushLorvivelYesBtn()
    {
        bUsedLorvivel = true;
        iCurLorvivelNum -= 1;
        textCurLorvivelNum.text = "x" + iCurLorvivelNum.ToString();
        btnLorvivel.interactable = false;
        SoundPlayer.PlaySe("SD_DAN_FLASH");
        PushCloseBtn();
    }

    /// <summary>
    /// 解答表現の「いいえ」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushLorvivelNoBtn()
    {

    }

    /// <summary>
    /// HP回復ボタンを押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushHpkaifukuBtn()
    {
        PushZettaikaitoNoBtn();

        PushJikanenchoNoBtn();

        PushLorvivelNoBtn();
    }

    /// <summary>
    /// HP回復の「はい」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushHpkaifukuYesBtn()
    {
        bUsedHpkaifuku = true;
        iCurHpkaifukuNum -= 1;
        textCurHpkaifukuNum.text = "x" + iCurHpkaifukuNum.ToString();
        btnHpkaifuku.interactable = false;
        SoundPlayer.PlaySe("SD_DAN_FLASH");
        PushCloseBtn();
    }

    /// <summary>
    /// HP回復の「いいえ」を押した時の処理
    /// </summary>
    /// <returns>返却値：void</returns>
    public void PushHpkaifukuNoBtn()
    {

    }

    /// <summary>
    /// メニューキャンセル
    /// </summary>
    public void PushMenuCancel()
    {
        PushCloseBtn();
    }

    /// <summary>
    /// ボタンのアニメーション
    /// </summary>
    public void SetButtonAnimator()
    {
        // The ready trigger is sent only while the menu is neither sliding in nor sliding out, so
        // a triggered animation is never cut off mid-slide.
        if(!IsAnimatorStateOut() && !IsAnimatorStateIn())
        {
            objAnimRoot.GetComponent<Animator>().SetTrigger("ready");
        }
    }

    /// <summary>
    /// ボタンアニメーション処理を切り替える
    /// </summary>
    /// <param name="bChange">切り替え判定値</param>
    public void SetChangeButtonAnime(bool bChange)
    {
        bChangeButtonAnime = bChange;
    }

    /// <summary>
    /// ボタンアニメーション処理判定を返す
    /// </summary>
    /// <returns></returns>
    public bool GetChangeButtonAnime()
    {
        return bChangeButtonAnime;
    }

    /// <summary>
    /// ボタンステータスを元に戻す
    /// </summary>
    public void ResetToggleState()
    {
        tglMenuButton.isOn = false;
    }

    /// <summary>
    /// アイテムウィンドウが開いていたら閉じる
    /// </summary>
    public void OpenItemWindow()
    {
        // The toggle is reset only after a touch was flagged and the animator has reached its out
        // state. Clearing the flag makes this run once per touch.
        if(bTouchButton && IsAnimatorStateOut())
        {
            ResetToggleState();
            bTouchButton = false;
        }
    }

    /// <summary>
    /// ボタンのステータスをONにする
    /// </summary>
    private void SetButtonInOn()
    {
        // Setting isOn also fires onValueChanged, which plays the open sound through PlayItemSE,
        // so the same sound is requested twice here.
        tglMenuButton.isOn = true;
        SoundPlayer.PlaySe("SD_TEACHER1");
    }

    /// <summary>
    /// ボタンタッチ判定をセットする
    /// </summary>
    /// <param name="bTouch">タッチ判定</param>
    public void SetButtonTouchFlag(bool bTouch)
    {
        bTouchButton = bTouch;
    }


    /// <summary>
    /// アニメーターがDefault状態か判定
    /// </summary>
    /// <returns>アニメーター状態</returns>
    private bool IsAnimatorStateDefault()
    {
        // State names must include the layer prefix, and they must match the state names in the
        // Animator controller exactly.
        if(objAnimRoot.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Base Layer.default"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// アニメーターがout状態か判定
    /// </summary>
    /// <returns>アニメーター状態</returns>
    private bool IsAnimatorStateOut()
    {
        if(objAnimRoot.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Base Layer.out"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// アニメーターがin状態か判定
    /// </summary>
    /// <returns>アニメーター状態</returns>
    private bool IsAnimatorStateIn()
    {
        if(objAnimRoot.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Base Layer.in"))
        {
            return true;
        }

        return false;
    }
}
