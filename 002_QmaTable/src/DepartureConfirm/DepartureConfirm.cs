/*
 * Runs the quest departure confirmation panel. It shows the current deck with emblem bonuses and
 * the selected quest's cost, then runs a step machine that decides whether the quest may start.
 * Callers first call Initialize, which clears old quest banners, resets the cost display, builds
 * deck thumbnails and sums deck power. They then call SetQuestInfo with the quest's requirements,
 * and run CoPlayIn and CoConfirm as coroutines. CoConfirm waits for the OK or back buttons, checks
 * power, stamina and gems, opens dialogs, stamina recovery or the gem shop as needed, and reports
 * through a Result; CoPlayOut hides the panel and releases the back key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using static ObjNullChecker;

using TMPro;
using System.Collections;
using System.Collections.Generic;
using Thumbnail;
using QmaEnums;

namespace DepartureConfirm
{
    /// <summary>
    /// クエスト出発確認画面
    /// </summary>
    public class DepartureConfirm : MonoBehaviour
    {
        #region enum
        /// <summary>
        /// States of the CoConfirm loop; each pass of the loop handles one state and sets the next,
        /// and the loop ends on Exit.
        /// </summary>
        private enum Step
        {
            QuestView, // 選択したクエストを表示中
            CheckPower, // 選択したクエストの奨励戦力とパーティーの総戦力をチェック
            ConfirmBrave, // 選択したクエストの奨励戦力が、自分の所持しているパーティーの総戦力以下の場合に再確認を促す
            CheckAp, // 選択したクエストのスタミナをチェック
            RecoverAp, // スタミナが少ないので回復を促す
            CheckAmounts, // 選択依頼の消費宝石のチェック
            PurchaseAmounts, //選択依頼の消費宝石の購入
            GotoShop, // 消費宝石の購入
            Confirm, // クエストを開始してもいいかどうかの再確認
            ConfirmAmounts, // クエストを開始してもいいかどうか再確認

            Exit, // 決定/キャンセルが選択されて出発確認が終わった

            /// <summary>
            /// Alias, so CoConfirm starts by waiting on the quest view for a button press.
            /// </summary>
            Enter = QuestView
        }
        #endregion

        #region Inspectorで設定するプロパティ
        /// <summary>
        /// 出発ボタン
        /// </summary>
        [SerializeField]
        [NotNull]
        private Button m_buttonOk = null;
        /// <summary>
        /// 戻るボタン
        /// </summary>
        [SerializeField]
        [NotNull]
        private Button[] m_buttonBack = null;

        /// <summary>
        /// 編成ボタン
        /// </summary>
        [SerializeField]
        private Button m_buttonPartyEdit = null;

        /// <summary>
        /// スタミナ
        /// </summary>
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI m_textStamina = null;

        /// <summary>
        /// キャラクター表示
        /// </summary>
        [SerializeField]
        [NotNull]
        private Transform m_character = null;

        /// <summary>
        /// キャラクター名（特性）
        /// </summary>
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI[] m_textFeatureName = null;

        /// <summary>
        /// 属性アイコン
        /// </summary>
        [SerializeField]
        [NotNull]
        private Image[] m_emblemIcon = null;
        /// <summary>
        /// 属性ボーナス
        /// </summary>
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI[] m_textEmblemBonus = null;

        /// <summary>
        /// 属性ブースト
        /// </summary>
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI[] m_textEmblemBoost = null;

        /// <summary>
        /// 出発ボタン説明
        /// </summary>
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI m_textOk = null;
        /// <summary>
        /// 出発ボタン説明（注意）
        /// </summary>
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI m_textOkCaution = null;

        // 無課金宝石(アイコン)
        [SerializeField]
        [NotNull]
        private Image m_imageCost = null;
        // 消費宝石
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI m_textCost = null;
        //消費宝石（開始できないバージョン）
        [SerializeField]
        [NotNull]
        private TextMeshProUGUI m_textCostShort = null;

        /// <summary>
        /// Driven by the "in" and "out" triggers in CoPlayIn and CoPlayOut; CoPlayIn reads layer 0
        /// to know when the "in" animation has finished.
        /// </summary>
        [SerializeField]
        [NotNull]
        private Animator m_animator = null;

        /// <summary>
        /// クエストバナー位置（ストーリークエスト）
        /// </summary>
        [SerializeField]
        [NotNull]
        private Transform m_transformStoryQuestPos = null;

        /// <summary>
        /// クエストバナー位置（曜日クエスト）
        /// </summary>
        [SerializeField]
        [NotNull]
        private Transform m_transformWeekQuestPos = null;

        /// <summary>
        /// クエストバナー位置（サブクエスト）
        /// </summary>
        [SerializeField]
        [NotNull]
        private Transform m_transformSubQuestPos = null;
        #endregion
        /// <summary>
        /// ストーリークエスト用QuestParts子階層設定位置
        /// </summary>
        public Transform TransformStoryQuestPos
        {
            // Parent for story quest banners; clear() destroys all of its children on each
            // Initialize.
            get
            {
                return m_transformStoryQuestPos;
            }
        }

        /// <summary>
        /// 曜日クエスト用Question子階層設定位置
        /// </summary>
        public Transform TransformWeekQuestPos
        {
            // Parent for week quest banners; also emptied by clear().
            get
            {
                return m_transformWeekQuestPos;
            }
        }
        /// <summary>
        /// サブクエスト用Question子階層設定位置
        /// </summary>
        public Transform TransformSubQuestPos
        {
            // Parent for sub quest banners; also emptied by clear().
            get
            {
                return m_transformSubQuestPos;
            }
        }

        /// <summary>
        /// 現在の所持戦力
        /// </summary>
        private uint m_totalPower = 0;

        /// <summary>
        /// 選択中のクエストの難易度
        /// </summary>
        private DungeonDifficulty m_difficulty;
        /// <summary>
        /// 選択時の属性情報
        /// </summary>
        private Emblem m_emblem;
        /// <summary>
        /// 選択中のクエストの推奨戦力
        /// </summary>
        private uint m_recommendedForces = 0;
        /// <summary>
        /// 選択中のクエストの必要スタミナ
        /// </summary>
        private uint m_requireAp = 0;
        /// <summary>
        /// 選択中のクエストの必要宝石
        /// </summary>
        private int m_requireAmounts = 0;

        /// <summary>
        /// 現在の所持戦力
        /// </summary>
        public uint TotalPower
        {
            // Sum of the deck's five full stats, set by SetCharacterInfo; it stays 0 until that
            // has run.
            get
            {
                return m_totalPower;
            }
        }
        #region public
        /// <summary>
        /// 初期設定
        /// </summary>
        public void Initialize(Emblem _emblem)
        {
            // Runs first so old banners and cost texts from a previous quest are gone before the
            // new data is shown.
            clear();

            // Must be stored before SetCharacterInfo, which reads m_emblem for each slot's icon
            // and bonus.
            m_emblem = _emblem;

            SetCharacterInfo();
        }

        /// <summary>
        /// クリア
        /// </summary>
        private void clear()
        {
            // Walks children from last to first, taking index i - 1, so i = childCount picks the
            // last child and i = 1 picks index 0; Destroy only takes effect at the end of the
            // frame, so the children stay in place during the loop.
            for (int i = m_transformStoryQuestPos.transform.childCount; 0 < i; i--)
            {
                Transform trans = m_transformStoryQuestPos.transform.GetChild(i - 1);
                Destroy(trans.gameObject);
            }
            for (int i = m_transformWeekQuestPos.transform.childCount; 0 < i; i--)
            {
                Transform trans = m_transformWeekQuestPos.transform.GetChild(i - 1);
                Destroy(trans.gameObject);
            }
            for (int i = m_transformSubQuestPos.transform.childCount; 0 < i; i--)
            {
                Transform trans = m_transformSubQuestPos.transform.GetChild(i - 1);
                Destroy(trans.gameObject);
            }
            // gem_pointはスマホ無くなってたのでこっちをデフォ表示で
            m_imageCost.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_gem.png");

            // Default cost texts; SetQuestInfo overwrites them when the quest needs stamina or
            // gems, or is closed.
            m_textCost.text = "(1回無料！)";
            m_textCostShort.text = "(閉鎖中)";

            // Starts in the startable layout: normal OK caption and normal cost text visible.
            setOkButtonStatus(true);
        }

        /// <summary>
        /// カード情報
        /// </summary>
        public void SetCharacterInfo()
        {
            // Indexed by the character's feature_id, so index 0 is an empty entry and ids 1 to 5
            // map to ATK, DEF, TEC, HP and MND; for example, feature_id 2 gives the DEF word.
            string[] feature_group = { string.Empty, Master.StringAccessor.Get("WORD_ATK_JP"), Master.StringAccessor.Get("WORD_DEF_JP"), Master.StringAccessor.Get("WORD_TEC_JP"), Master.StringAccessor.Get("WORD_HP_JP"), Master.StringAccessor.Get("WORD_MND_JP") };

            List<QmaCharacterInstanceData> decklist = ResponseCacheBase<CharacterCache>.Instance.Deck;

            // Removes only earlier thumbnails, meaning children with a ThumbnailBase component,
            // and keeps any other children of m_character; the loop runs backwards for the same
            // reason as in clear().
            for (int i = m_character.childCount; 0 < i; i--)
            {
                Transform child = m_character.GetChild(i - 1);
                if (null != child.gameObject.GetComponent<ThumbnailBase>())
                {
                    Destroy(child.gameObject);
                }
            }
            // One thumbnail and one set of labels per deck member; the four label arrays must have
            // at least decklist.Count entries, because slot i uses index i in each of them.
            for (int i = 0; i < decklist.Count; i++)
            {
                var thumbnail = Thumbnail.Factory.CreateCharacterThumbnail(m_character);
                thumbnail.SetFromInstanceData(decklist[i]);
                // View state, because the thumbnails only display the deck here.
                thumbnail.buttonState = CharacterThumbnail.ButtonState.View;

                int feature_id = (int)decklist[i].MasterDetail.feature_id;
                m_textFeatureName[i].text = feature_group[feature_id];

                // Every slot shows the same icon, the one for the emblem chosen in Initialize;
                // only the bonus value differs per character.
                m_emblemIcon[i].sprite = IconUtility.attackType.GetSpriteSmall(m_emblem);
                uint emblemBonus = ResponseCacheUtil.GetEmblemBonus(decklist[i].CharaId, m_emblem);
                // For a bonus of 20 this gives "+20%", and the boost label reuses that text behind
                // a prefix.
                m_textEmblemBonus[i].text = string.Format("+{0}%", emblemBonus);
                m_textEmblemBoost[i].text = "特攻" + m_textEmblemBonus[i].text;
            }

            uint totalStatus_HP = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Hp);
            uint totalStatus_ATK = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Atk);
            uint totalStatus_DEF = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Def);
            uint totalStatus_TEC = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Tec);
            uint totalStatus_MND = ResponseCacheUtil.GetDeckFullStatus(ResponseCacheUtil.Status.Mnd);

            // Total power is the plain sum of the five deck stats, e.g. HP 1200 + ATK 300 + DEF
            // 250 + TEC 150 + MND 100 = 2000; CoConfirm compares this value with the recommended
            // power.
            m_totalPower = totalStatus_HP + totalStatus_ATK + totalStatus_DEF + totalStatus_TEC + totalStatus_MND;

        }

        /// <summary>
        /// 担任依頼情報
        /// </summary>
        public void SetQuestInfo(DungeonDifficulty _difficulty, uint _recomend_foces, uint _requireAp, int _requireAmounts)
        {
            // These values feed the CheckPower, CheckAp and CheckAmounts steps of CoConfirm, so
            // this must be called before CoConfirm starts.
            m_difficulty = _difficulty;
            m_recommendedForces = _recomend_foces;
            m_requireAp = _requireAp;
            m_requireAmounts = _requireAmounts;
            // Resets to the startable layout, so a quest shown after a closed one does not keep
            // the closed layout.
            setOkButtonStatus(true);

            //スタミナの表示を変更
            if (0 < _requireAp)
            {
                // With a stamina cost of 10, both cost texts become "(10消費)" and the icon switches
                // to stamina.
                m_imageCost.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_Stamina.png");
                m_textCost.text = string.Format("({0}消費)", _requireAp);
                m_textCostShort.text = m_textCost.text;
            }

            //宝石の表示を変更
            if (0 < _requireAmounts)
            {
                // Gem cost is applied after stamina, so when both are positive the text shows the
                // gem count while the icon stays as it was.
                m_textCost.text = string.Format("({0}消費)", _requireAmounts);
                m_textCostShort.text = m_textCost.text;
            }

            //依頼が閉鎖中なら開始できない表示にする
            if(-1 == _requireAmounts)
            {
                // A cost of -1 marks a closed quest: only the short cost text is changed, and the
                // layout swaps to the caution caption and the short cost text.
                m_textCostShort.text = "(閉鎖中)";
                setOkButtonStatus(false);
            }
        }

        // 出発ボタン説明と消費表示の切り替え
        private void setOkButtonStatus(bool _ok)
        {
            // Shows exactly one caption and one cost text of each pair: true shows the normal
            // pair, false shows the caution and short pair.
            if (_ok)
            {
                m_textOk.gameObject.SetActive(true);
                m_textOkCaution.gameObject.SetActive(false);
                m_textCost.gameObject.SetActive(true);
                m_textCostShort.gameObject.SetActive(false);
            }
            else
            {
                m_textOk.gameObject.SetActive(false);
                m_textOkCaution.gameObject.SetActive(true);
                m_textCost.gameObject.SetActive(false);
                m_textCostShort.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Sets the stamina icon and a no-cost text in both cost texts; it leaves the caption and
        /// cost visibility unchanged.
        /// </summary>
        public void SetOkButtonTutrial()
        {
            m_imageCost.sprite = AbUtil.CreateResourceDefault<Sprite>("SceneData/Common/texture_v1/point_Stamina.png");
            m_textCost.text = "(消費なし)";
            m_textCostShort.text = m_textCost.text;
        }

        /// <summary>
        /// 確認ダイアログ表示演出の再生
        /// </summary>
        public IEnumerator CoPlayIn()
        {
            m_animator.SetTrigger("in");

            // Skips one frame so the animator has taken the "in" trigger before its state is read.
            yield return null;
            // Waits until layer 0's current state has played through once, normalizedTime reaching
            // 1.
            yield return new WaitWhile(() =>
            {
                return m_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
            });
            // Buttons are enabled only after the animation ends, so no press is taken while the
            // panel is still entering.
            SetAllButtonInteractable(true);
            // The device back key acts like the first back button, which sets bCancel if CoConfirm
            // is waiting on the quest view.
            SingletonBehaviour<BackKeyManager>.Instance.Regist("DepartureConfirm", () =>
            {
                m_buttonBack[0].onClick.Invoke();
            });
        }

        /// <summary>
        /// 確認ダイアログ非表示演出の再生
        /// </summary>
        public IEnumerator CoPlayOut()
        {
            // Disables buttons first so nothing is pressed during the exit animation; the
            // coroutine does not wait for that animation.
            SetAllButtonInteractable(false);
            m_animator.SetTrigger("out");
            // Uses the same key string as the Regist call in CoPlayIn.
            SingletonBehaviour<BackKeyManager>.Instance.Unregist("DepartureConfirm");
            yield break;
        }

        /// <summary>
        /// ボタンをすべて非操作状態あるいは操作可能状態にする
        /// </summary>
        public void SetAllButtonInteractable(bool _interactable)
        {
            // Covers the OK button and every back button, but not the party edit button.
            m_buttonOk.interactable = _interactable;
            for (int i = 0; i < m_buttonBack.Length; i++)
            {
                m_buttonBack[i].interactable = _interactable;
            }
        }

        /// <summary>
        /// 出発確認処理
        /// </summary>
        public IEnumerator CoConfirm(UnityAction<Result> _onEnd)
        {
            // A single Result object is shared by the button lambdas, the loop and the _onEnd
            // callback.
            Result result = new Result();
            result.bOk = false;
            result.bCancel = false;

            Step step = Step.Enter;
            // Each pass runs one step, and steps that yield keep the coroutine alive until their
            // dialog, recovery or shop is finished.
            while (step != Step.Exit)
            {
                switch (step)
                {
                    case Step.QuestView://ダイアログ表示演出

                        // Flags are cleared on every entry, so returning here after a declined
                        // dialog needs a fresh button press.
                        result.bOk = false;
                        result.bCancel = false;

                        // Listeners are removed before being added again, so re-entering this step
                        // does not stack handlers.
                        m_buttonOk.onClick.RemoveAllListeners();
                        m_buttonOk.onClick.AddListener(() =>
                        {
                            SoundPlayer.PlaySe("SD_MODE_SELECT");
                            result.bOk = true;
                        });
                        for (int i = 0; i < m_buttonBack.Length; i++)
                        {
                            m_buttonBack[i].onClick.RemoveAllListeners();
                            m_buttonBack[i].onClick.AddListener(() =>
                            {
                                SoundPlayer.PlaySe("SD_TEACHER2");
                                result.bCancel = true;
                            });
                        }

                        // 選択されるまでループ
                        yield return new WaitWhile(() => !result.bOk && !result.bCancel);

                        // 決定か戻るのどちらか先に処理された方で選択とする
                        if (result.bOk == true)
                        {
                            step = Step.CheckPower;
                        }
                        else
                        {
                            step = Step.Exit;
                        }
                        break;
                    case Step.CheckPower:
                        // 推奨戦力以下ならば再確認を促す
                        if (m_totalPower <= m_recommendedForces)
                        {
                            step = Step.ConfirmBrave;
                        }
                        else
                        {
                            step = Step.CheckAp;
                        }
                        break;
                    case Step.ConfirmBrave:
                        // Starts as false, so if the dialog closes without either button the
                        // answer counts as no and the flow returns to the quest view.
                        bool bDiagYes = false;
                        Dialog dialog = Dialog.CreateWithoutCanvas(null);
                        // The message format receives the recommended power first and the current
                        // total second.
                        dialog.SetMessage(string.Format(Master.StringAccessor.Get("QUEST_SELECT_UNDER_RECOMMEND_POWER"), m_recommendedForces, m_totalPower));
                        dialog.AddButtonSetYesNo(
                            // はい
                            () =>
                            {
                                bDiagYes = true;
                            },
                            // いいえ
                            () =>
                            {
                                bDiagYes = false;
                            }
                        );
                        // Closing of the dialog is detected by the dialog reference comparing
                        // equal to null.
                        yield return new WaitWhile(() => dialog != null);

                        if (bDiagYes)
                        {
                            step = Step.CheckAp;
                        }
                        else
                        {
                            step = Step.QuestView;
                        }
                        break;
                    case Step.CheckAp:
                        if (0 < m_requireAp)  //スタミナ消費があればチェック
                        {
                            // Free and paid stamina together count toward the requirement; for
                            // example, stamina 6 plus paid 3 gives 9, which is short of a
                            // requirement of 10 and leads to RecoverAp.
                            uint totalAp = ResponseCacheBase<UserDataCache>.Instance.Get().Stamina + ResponseCacheBase<UserDataCache>.Instance.Get().PaidStamina;

                            if (m_requireAp > totalAp)
                            {
                                step = Step.RecoverAp;
                            }
                            else
                            {
                                step = Step.CheckAmounts;
                            }
                        }
                        else
                        {
                            step = Step.CheckAmounts;
                        }
                        break;
                    case Step.RecoverAp:
                        // Init sets the default result, which is used if the recovery sequence
                        // never calls back.
                        ApRecoverSequence.Result recoverResult = new ApRecoverSequence.Result();
                        recoverResult.Init();
                        yield return ApRecoverSequence.CoSequence((res) =>
                        {
                            recoverResult = res;
                        });

                        // After a successful recovery the stamina is checked again rather than
                        // assumed to be enough.
                        if (recoverResult.isRecoverd == true)   //回復できたらスタミナを再チェック
                        {
                            step = Step.CheckAp;
                        }
                        else    //回復できなかったらクエスト表示へ
                        {
                            step = Step.QuestView;
                        }
                        break;
                    case Step.CheckAmounts:
                        // Zero and negative costs, including the -1 closed marker, skip the gem
                        // check and go to the plain confirmation.
                        if(0 < m_requireAmounts) //必要宝石があればチェック
                        {
                            //宝石が無ければ購入画面へ
                            if (m_requireAmounts > ResponseCacheBase<UserDataCache>.Instance.Get().Stone)
                            {
                                step = Step.PurchaseAmounts;
                            }
                            else
                            {
                                step = Step.ConfirmAmounts;
                            }
                        }
                        else
                        {
                            step = Step.Confirm;
                        }
                        break;
                    case Step.PurchaseAmounts:
                        uint needamount = 0;
                        bDiagYes = false;
                        // Only reached when the cost is greater than the gems held, so the
                        // difference is positive; a cost of 50 and 30 gems gives 20.
                        needamount = (uint)m_requireAmounts - ResponseCacheBase<UserDataCache>.Instance.Get().Stone;
                        dialog = Dialog.CreateWithoutCanvas(null);
                        dialog.SetMessage(string.Format(Master.StringAccessor.Get("STONE_MISSING"), needamount));
                        dialog.AddButtonSetYesNo(
                            // はい
                            () =>
                            {
                                bDiagYes = true;
                            },
                            // いいえ
                            () =>
                            {
                                bDiagYes = false;
                            }
                        );
                        yield return new WaitWhile(() => dialog != null);

                        if (bDiagYes)
                        {
                            step = Step.GotoShop;
                        }
                        else
                        {
                            step = Step.QuestView;
                        }
                        break;
                    case Step.GotoShop:
                        bool bSceneEnd = false;
                        // Opens the gem shop on the most recently added scene stack and waits for
                        // its close callback.
                        SceneStackBase sceneStack = SceneStackBase.FindLastAddedScene();
                        sceneStack.AddSubScene("ShopGem", null, (_userData) =>
                        {
                            bSceneEnd = true;
                        });
                        yield return new WaitWhile(() => !bSceneEnd);
                        // After the shop closes, the gem count is checked again, so the player
                        // either has enough now or is asked to buy again.
                        step = Step.CheckAmounts;
                        break;
                    case Step.Confirm:
                        dialog = Dialog.Create(gameObject);
                        dialog.SetMessage(Master.StringAccessor.Get("QUEST_SELECT_COMFIRM"));
                        // Here the buttons set the next step directly; if the dialog closes
                        // without either button, step stays Confirm and the dialog is shown again.
                        dialog.AddButtonSetYesNo(
                            // はい
                            () =>
                            {
                                // result.bOk is still true from the quest view, so the caller gets
                                // a positive result.
                                step = Step.Exit;
                            },
                            // いいえ
                            () =>
                            {
                                step = Step.QuestView;
                            }
                        );
                        yield return new WaitWhile(() => dialog != null);
                        break;
                    case Step.ConfirmAmounts:
                        dialog = Dialog.Create(gameObject);
                        // The message format receives the gem cost.
                        dialog.SetMessage(string.Format(Master.StringAccessor.Get("QUEST_SELECT_COMFIRM_STONE"), m_requireAmounts));
                        dialog.AddButtonSetYesNo(
                            // はい
                            () =>
                            {
                                step = Step.Exit;
                            },
                            // いいえ
                            () =>
                            {
                                step = Step.QuestView;
                            }
                        );
                        yield return new WaitWhile(() => dialog != null);
                        break;

                    // No other step values are handled; Exit ends the loop before the switch is
                    // reached, and after the loop the shared Result is passed to _onEnd.
                    default:
                        break;
                }
            }

            // 結果返す
            _onEnd.Invoke(result);
        }

        /// <summary>
        /// 結果
        /// </summary>
        public class Result
        {
            /// <summary>
            /// bOk is set when OK was pressed on the last quest view; bCancel is set when a back
            /// button or the back key was used.
            /// </summary>
            public bool bOk;
            public bool bCancel;
        }

        /// <summary>
        /// 編成ボタンにシーン追加を登録する
        /// </summary>
        /// <param name="_addSubScene"></param>
        public void SetOnEditPartyEvent(UnityAction _addSubScene)
        {
            // Replaces any handler added earlier, so repeated calls leave one party edit action.
            m_buttonPartyEdit.onClick.RemoveAllListeners();
            m_buttonPartyEdit.onClick.AddListener(_addSubScene);
        }

        /// <summary>
        /// 依頼の決定を送る
        /// </summary>
        public void PushComfirm()
        {
            // Runs the OK button's listeners in code, which sets bOk while CoConfirm waits on the
            // quest view; the pressed trigger then plays the button's press animation as feedback.
            m_buttonOk.onClick.Invoke();
            m_buttonOk.animator.SetTrigger(m_buttonOk.animationTriggers.pressedTrigger);
        }
        #endregion
    }
} // DepartureConfirm namespace
