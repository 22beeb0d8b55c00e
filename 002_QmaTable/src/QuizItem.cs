/*
 * Runs the in-quiz item menu for four item kinds. A menu button opens a panel of item buttons,
 * each item button opens its own confirmation dialog, and that dialog's YES button calls an action
 * supplied by the caller through SetYesButton. SetQuizItemNum writes the held counts and
 * before-and-after text and disables the buttons of used-up items, while SetYesButton disables the
 * two items whose action is null. Start also builds a fixed pool of effect copies that PlayEffect
 * and PlayEffectPos reuse in turn.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// クイズメニュクラス
/// </summary>
public class QuizItem : MonoBehaviour
{
    //--------------------------------------------------
    // オブジェクト関連変数
    //--------------------------------------------------
    /// <summary>
    /// ゲームメニュボタン
    /// </summary>
    public GameObject       objMenuButton;
    /// <summary>
    /// ゲームメニュボタンボタンコンポーネント
    /// </summary>
    public Button           btnMenuButton;
    /// <summary>
    /// ゲームメニュ閉じるボタン
    /// </summary>
    public GameObject       objCloseButton;

    //--------------------------------------------------
    // オブジェクト表示パネル
    //--------------------------------------------------
    /// <summary>
    /// クイズアイテム
    /// </summary>
    public GameObject       objQuizItem;
    /// <summary>
    /// メニューパネル
    /// </summary>
    public GameObject       objMenu;
    /// <summary>
    /// 絶対解答使用確認ダイアログ
    /// </summary>
    public GameObject       objDialogZettaikaito;
    /// <summary>
    /// 時間延長使用確認ダイアログ
    /// </summary>
    public GameObject       objDialogJikanencho;
    /// <summary>
    /// 解答数減少使用確認ダイアログ
    /// </summary>
    public GameObject       objDialogLorvivel;
    /// <summary>
    /// HP回復使用確認ダイアログ
    /// </summary>
    public GameObject       objDialogHpkaifuku;

    //--------------------------------------------------
    // ボタン関連
    //--------------------------------------------------
    /// <summary>
    /// 絶対解答ボタン
    /// </summary>
    public Button           btnZettaikaito;
    /// <summary>
    /// 時間延長ボタン
    /// </summary>
    public Button           btnJikanencho;
    /// <summary>
    /// 解答数減少ボタン
    /// </summary>
    public Button           btnLorvivel;
    /// <summary>
    /// HP回復ボタン
    /// </summary>
    public Button           btnHpkaifuku;
    
    
    //--------------------------------------------------
    // アイテムダイアログボタン
    //--------------------------------------------------
    /// <summary>
    /// 絶対解答使用确认ダイアログボタン「ＹＥＳ」
    /// </summary>
    public Button           btnZettaikaitoYes;
    /// <summary>
    /// 時間延長使用确认ダイアログボタン「ＹＥＳ」
    /// </summary>
    public Button           btnJikanenchoYes;
    /// <summary>
    /// 解答数減少使用确认ダイアログボタン「ＹＥＳ」
    /// </summary>
    public Button           btnLorvivelYes;
    /// <summary>
    /// HP回復使用确认ダイアログボタン「ＹＥＳ」
    /// </summary>
    public Button           btnHpkaifukuYes;
    
    
    //--------------------------------------------------
    // 使用したアイテムのテキスト
    //--------------------------------------------------
    /// <summary>
    /// 絶対解答表示テキスト
    /// </summary>
    public Text             textCurZettaikaitoNum;
    /// <summary>
    /// 時間延長表示テキスト
    /// </summary>
    public Text             textCurJikanenchoNum;
    /// <summary>
    /// 解答数減少表示テキスト
    /// </summary>
    public Text             textCurLorvivelNum;
    /// <summary>
    /// HP回復表示テキスト
    /// </summary>
    public Text             textCurHpkaifukuNum;
    
    //--------------------------------------------------
    // アイテム使用数
    //--------------------------------------------------
    /// <summary>
    /// 絶対解答数
    /// </summary>
    private int             iCurZettaikaitoNum;
    /// <summary>
    /// 時間延長数
    /// </summary>
    private int             iCurJikanenchoNum;
    /// <summary>
    /// 解答数減少数
    /// </summary>
    private int             iCurLorvivelNum;
    /// <summary>
    /// HP回復数
    /// </summary>
    private int             iCurHpkaifukuNum;
    //--------------------------------------------------
    // アイテム使用数増加量テキスト
    //--------------------------------------------------
    public Text             textZettaikaitoExText;
    /// <summary>
    /// 時間延長数量
    /// </summary>
    public Text             textJikanenchoExText;
    /// <summary>
    /// 解答数減少数量
    /// </summary>
    public Text             textLorvivelExText;
    /// <summary>
    /// HP回復数量
    /// </summary>
    public Text             textHpkaifukuExText;
    
    
    //--------------------------------------------------
    // 効果発動オブジェクト
    //--------------------------------------------------
    /// <summary>
    /// エフェクト表示場所
    /// </summary>
    public GameObject       objEffectParent;
    /// <summary>
    /// エフェクト
    /// </summary>
    public GameObject       objEffect;
    /// <summary>
    /// 表示するエフェクト位置
    /// </summary>
    int						iCurEffectNum;
    /// <summary>
    /// 効果発動オブジェクト制限数
    /// </summary>
    int 					iMaxEffectNum = 5;
    /// <summary>
    /// 効果発動置換え用オブジェクト
    /// </summary>
    GameObject[]			objEffectGrps;


    //--------------------------------------------------
    // 開始時の処理
    //--------------------------------------------------
    void Start()
    {
        // 表示ステータスを初期化
        objCloseButton.SetActive( false );
        // The menu and its close button start hidden, as do the four dialogs below; PushMenuBtn
        // shows the menu.
        objMenu.SetActive( false );

        // ゲームメニュインフォメーションを非表示に
        objDialogZettaikaito.SetActive( false );
        objDialogJikanencho.SetActive( false );
        objDialogLorvivel.SetActive( false );
        objDialogHpkaifuku.SetActive( false );

        // 効果発動オブジェクトの設定
        SetEffectGroups( iMaxEffectNum );
        // The pool built just above must exist before PlayEffect or PlayEffectPos is called, since
        // both index objEffectGrps directly.
        objEffect.SetActive( false );
    }


    //--------------------------------------------------
    // ゲームメニュ表示設定
    //--------------------------------------------------
    public void SetActiveMenuButton( bool is_active )
    {
        // Comparing with the current state first skips SetActive when nothing would change;
        // SetInteractableMenuButton does the same for interactable.
        if ( objMenuButton.activeSelf != is_active )
        {
            objMenuButton.SetActive( is_active );
        }
    }


    //--------------------------------------------------
    // ゲームメニュボタンインタラクタブル設定
    //--------------------------------------------------
    public void SetInteractableMenuButton( bool is_interactable )
    {
        if ( btnMenuButton.interactable != is_interactable )
        {
            btnMenuButton.interactable = is_interactable;
        }
    }


    //--------------------------------------------------
    // ダイアログＹＥＳボタン設定
    //--------------------------------------------------
    public void SetYesButton(
        UnityAction Zettaikaito,
        UnityAction Jikanencho,
        UnityAction Lorvivel,
        UnityAction Hpkaifuku
    )
    {
        // Each call adds listeners rather than replacing them, so calling it twice runs every
        // action twice per YES click.
        SetZettaikaitoYesButton( Zettaikaito );
        SetJikanenchoYesButton( Jikanencho );
        SetLorvivelYesButton( Lorvivel );
        SetHpkaifukuYesButton( Hpkaifuku );
    }

    /// <summary>
    /// Unlike the last two items, the action is added as given, with no null test and no change to
    /// the item button.
    /// </summary>
    public void SetZettaikaitoYesButton( UnityAction Zettaikaito )
    {
        btnZettaikaitoYes.onClick.AddListener( Zettaikaito );
    }

    public void SetJikanenchoYesButton( UnityAction Jikanencho )
    {
        btnJikanenchoYes.onClick.AddListener( Jikanencho );
    }

    public void SetLorvivelYesButton( UnityAction Lorvivel )
    {
        // A null action disables the item button itself, so this item's dialog and YES button
        // cannot be reached from the menu.
        if( Lorvivel == null )
        {
            btnLorvivel.interactable = false;
        }
        else
        {
            btnLorvivelYes.onClick.AddListener( Lorvivel );
        }
    }

    public void SetHpkaifukuYesButton( UnityAction Hpkaifuku )
    {
        if( Hpkaifuku == null )
        {
            btnHpkaifuku.interactable = false;
        }
        else
        {
            btnHpkaifukuYes.onClick.AddListener( Hpkaifuku );
        }
    }


    //--------------------------------------------------
    // 効果発動オブジェクト制限数
    // numの値で、複製するオブジェクトの数が決まる
    //--------------------------------------------------
    void SetEffectGroups( int num )
    {
        // Builds num inactive copies named Effect0, Effect1 and so on under objEffectParent;
        // SetParent with false keeps each copy's local transform values.
        objEffectGrps = new GameObject[ num ];

        // オブジェクトを有効にする（オブジェクトをコピーする場合は有効にしないとOnDestroyが呼ばれてしまう
        if ( !objEffect.activeSelf )
        {
            objEffect.SetActive( true );
        }

        // エフェクトを複製する処理
        for ( int i = 0; i < num; i++ )
        {
            objEffectGrps[i] = (GameObject)Instantiate( objEffect );
            objEffectGrps[i].transform.SetParent( objEffectParent.transform, false );
            objEffectGrps[i].name = "Effect" + i;
            objEffectGrps[i].SetActive( false );
        }
        // コピーしたら、コピー元は非表示にする。
        objEffect.SetActive( false );
    }


    //--------------------------------------------------
    // 効果発動オブジェクトを動かす処理
    //--------------------------------------------------
    public void PlayEffect( Vector3 position )
    {
        // Round-robin over the pool: the index runs 0 to 4 and wraps, so the sixth call reuses
        // Effect0 even if it is still showing, with the position taken as local to
        // objEffectParent. iMaxEffectNum sizes the pool in Start and is the modulus here, so it
        // must not change afterwards.
        objEffectGrps[iCurEffectNum].transform.localPosition = position;
        objEffectGrps[iCurEffectNum].SetActive( true );
        iCurEffectNum++;
        iCurEffectNum %= iMaxEffectNum;
    }
    public void PlayEffectPos( Vector3 position )
    {
        // Same rotation as PlayEffect, but the position is in world space.
        objEffectGrps[iCurEffectNum].transform.position = position;
        objEffectGrps[iCurEffectNum].SetActive( true );
        iCurEffectNum++;
        iCurEffectNum %= iMaxEffectNum;
    }


    //--------------------------------------------------
    // アイテムの所持数を各アイテムに反映する
    //--------------------------------------------------
    public void SetQuizItemNum( int zettaikaito_num, int jikanencho_num, int lorvivel_num, int hpkaifuku_num)
    {
        // 絶対解答関連
        iCurZettaikaitoNum = zettaikaito_num;
        textCurZettaikaitoNum.text = iCurZettaikaitoNum.ToString();
        // With 3 held this reads （所持数：3→2）, the count before and after one use; a count of 0 gives
        // 0→-1, but the button is disabled just below.
        textZettaikaitoExText.text = "（所持数：" + iCurZettaikaitoNum.ToString() + "→" + ( iCurZettaikaitoNum - 1 ).ToString() + "）";
        // アイテム所持数０の時は押せなくする
        if( iCurZettaikaitoNum <= 0 )
        {
            // Buttons are only ever disabled here; a later call with a positive count does not
            // turn one back on.
            btnZettaikaito.interactable = false;
        }

        // 時間延長関連
        iCurJikanenchoNum = jikanencho_num;
        textCurJikanenchoNum.text = iCurJikanenchoNum.ToString();
        textJikanenchoExText.text = "（所持数：" + iCurJikanenchoNum.ToString() + "→" + ( iCurJikanenchoNum - 1 ).ToString() + "）";
        // アイテム所持数０の時は押せなくする
        if( iCurJikanenchoNum <= 0 )
        {
            btnJikanencho.interactable = false;
        }
        // 解答数減少関連
        iCurLorvivelNum = lorvivel_num;
        textCurLorvivelNum.text = iCurLorvivelNum.ToString();
        textLorvivelExText.text = "（所持数：" + iCurLorvivelNum.ToString() + "→" + ( iCurLorvivelNum - 1 ).ToString() + "）";
        // アイテム所持数０の時は押せなくする
        if( iCurLorvivelNum <= 0 )
        {
            // This button may already be disabled by SetLorvivelYesButton receiving a null action,
            // and HP recovery works the same way.
            btnLorvivel.interactable = false;
        }

        // HP回復関連
        iCurHpkaifukuNum = hpkaifuku_num;
        textCurHpkaifukuNum.text = iCurHpkaifukuNum.ToString();
        textHpkaifukuExText.text = "（所持数：" + iCurHpkaifukuNum.ToString() + "→" + ( iCurHpkaifukuNum - 1 ).ToString() + "）";
        // アイテム所持数０の時は押せなくする
        if( iCurHpkaifukuNum <= 0 )
        {
            btnHpkaifuku.interactable = false;
        }
    }

    //--------------------------------------------------
    // ゲームメニュオープン
    //--------------------------------------------------
    public void PushMenuBtn()
    {
        // メニュー項目を表示
        if( !objMenu.activeSelf )
        {
            // Opening the menu always starts with every confirmation dialog closed.
            objMenu.SetActive( true );
        }
        // クローズボタンを表示
        if( !objCloseButton.activeSelf )
        {
            objCloseButton.SetActive( true );
        }

        // インフォメーションが出ていたら消す
        if( objDialogZettaikaito )
        {
            // Unity's null test skips dialog references that are unassigned or destroyed.
            objDialogZettaikaito.SetActive( false );
        }
        if( objDialogJikanencho )
        {
            objDialogJikanencho.SetActive( false );
        }
        if( objDialogLorvivel )
        {
            objDialogLorvivel.SetActive( false );
        }
        if( objDialogHpkaifuku )
        {
            objDialogHpkaifuku.SetActive( false );
        }
    }


    //--------------------------------------------------
    // メニュ終わり。
    //--------------------------------------------------
    public void PushCloseBtn()
    {
        // メニュー項目を非表示
        if( objMenu.activeSelf )
        {
            // The dialogs are not touched here; PushMenuBtn closes them the next time the menu
            // opens.
            objMenu.SetActive( false );
        }
        // クローズボタンを非表示
        if( objCloseButton.activeSelf )
        {
            objCloseButton.SetActive( false );
        }
    }

    //--------------------------------------------------
    // 絶対解答インフォメーション表示
    //--------------------------------------------------
    public void PushZettaikaitoBtn()
    {
        // インフォメーション表示
        if( !objDialogZettaikaito.activeSelf )
        {
            // Shows this dialog and closes the other three through their No handlers, so only one
            // confirmation dialog is open at a time; the other three show handlers follow the same
            // pattern.
            objDialogZettaikaito.SetActive( true );
        }

        // その他のパネルを非表示
        PushJikanenchoNoBtn();
        PushLorvivelNoBtn();
        PushHpkaifukuNoBtn();
    }


    //--------------------------------------------------
    // 絶対解答インフォメーション非表示
    //--------------------------------------------------
    public void PushZettaikaitoNoBtn()
    {
        // インフォメーション非表示
        if( objDialogZettaikaito.activeSelf )
        {
            // Closing a dialog that is already closed does nothing, so the show handlers can call
            // every No handler freely.
            objDialogZettaikaito.SetActive( false );
        }
    }

    //--------------------------------------------------
    // 時間延長インフォメーション表示
    //--------------------------------------------------
    public void PushJikanenchoBtn()
    {
        // インフォメーション表示
        if( !objDialogJikanencho.activeSelf )
        {
            objDialogJikanencho.SetActive( true );
        }

        // その他のパネルを非表示
        PushZettaikaitoNoBtn();
        PushLorvivelNoBtn();
        PushHpkaifukuNoBtn();
    }


    //--------------------------------------------------
    // 時間延長インフォメーション非表示
    //--------------------------------------------------
    public void PushJikanenchoNoBtn()
    {
        // インフォメーション非表示
        if( objDialogJikanencho.activeSelf )
        {
            objDialogJikanencho.SetActive( false );
        }
    }


    //--------------------------------------------------
    // 解答数減少インフォメーション表示
    //--------------------------------------------------
    public void PushLorvivelBtn()
    {
        // インフォメーション表示
        if( !objDialogLorvivel.activeSelf )
        {
            objDialogLorvivel.SetActive( true );
        }

        // その他のパネルを非表示
        PushZettaikaitoNoBtn();
        PushJikanenchoNoBtn();
        PushHpkaifukuNoBtn();
    }


    //--------------------------------------------------
    // 解答数減少インフォメーション非表示
    //--------------------------------------------------
    public void PushLorvivelNoBtn()
    {
        // インフォメーション非表示
        if( objDialogLorvivel.activeSelf )
        {
            objDialogLorvivel.SetActive( false );
        }
    }

    //--------------------------------------------------
    // HP回復インフォメーション表示
    //--------------------------------------------------
    public void PushHpkaifukuBtn()
    {
        // インフォメーション表示
        if( !objDialogHpkaifuku.activeSelf )
        {
            objDialogHpkaifuku.SetActive( true );
        }

        // その他のパネルを非表示
        PushZettaikaitoNoBtn();
        PushJikanenchoNoBtn();
        PushLorvivelNoBtn();
    }


    //--------------------------------------------------
    // HP回復インフォメーション非表示
    //--------------------------------------------------
    public void PushHpkaifukuNoBtn()
    {
        // インフォメーション非表示
        if( objDialogHpkaifuku.activeSelf )
        {
            objDialogHpkaifuku.SetActive( false );
        }
    }

    /// <summary>
    /// Cancelling behaves exactly like the close button.
    /// </summary>
    public void PushMenuCancel()
    {
        PushCloseBtn();
    }
}
