/*
 * Fills one row of a special-mission or achievement list: progress count, percentage bar, end-date
 * text, reward name and thumbnail, plus get-reward and go buttons. A Set method fills the row,
 * then stores a dialog state, the reward callback and the ids it needs. info_dialog, wired to the
 * go button, either jumps to another scene through the Wanted component on the root object or
 * shows a message dialog for the stored state. For a cleared, unclaimed entry it calls the reward
 * callback instead of showing a dialog. SetButtonEnabled switches buttons found by child path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class Wanted_Node_tokubetukadai : MonoBehaviour
{
	[SerializeField]
    private GameObject pf_ItemThumbnail_;
	[SerializeField]
    private Transform ts_ItemThumbnail_pos_;
    [SerializeField]
    private GameObject icon_New_;
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject icon_Got_;
    [SerializeField]
    private TextMeshProUGUI text_title_;
    [SerializeField]
    private TextMeshProUGUI text_item_;
    [SerializeField]
    private TextMeshProUGUI text_Count_;
    [SerializeField]
    private TextMeshProUGUI text_CountRate_;
    [SerializeField]
    private Image img_CountRage_;
    [SerializeField]
    private TextMeshProUGUI text_day_;
    [SerializeField]
    private GameObject go_GetButton_;
    [SerializeField]
    private Button btn_GetButton_;
    [SerializeField]
    private GameObject go_GoButton_;
    [SerializeField]
    private Button btn_GoButton_;
    [SerializeField]
    private Button btn_InfoDialog_;
    /// <summary>
    /// Called with the schedule id and start date for a mission, or with the achievement id and an
    /// empty string for an achievement.
    /// </summary>
    public delegate void GetRewardDelegate(uint id, string start_date);
    private GetRewardDelegate get_reward_delegate_func_;
    [SerializeField]
    private uint get_reward_delegate_id_ = uint.MaxValue;
    /// <summary>
    /// 0 means "no mission to jump to"; transit returns false for it, and the achievement setup
    /// never assigns it.
    /// </summary>
    [SerializeField]
    private uint get_reward_mission_id_ = 0;
    [SerializeField]
    private string get_reward_start_date_ = string.Empty;

    /// <summary>
    /// Chosen by the Set methods in priority order: reward received, then finished, then new, then
    /// normal.
    /// </summary>
    private enum E_INFO_DIALOG_STAT
    {
        None_,
        New_, // 新規
        Normal_, // 初期
        Clear_, // クリア
        Got_, // 獲得済み
        AchievementNew_, //アチーブメント新規
        AchievementGot_, // アチーブメント獲得済み
    };

    private E_INFO_DIALOG_STAT info_dialog_stat_;
    
    private void    Awake()
    {
        // The info button stays non-interactable and the go button hidden until a Set method
        // decides otherwise; the achievement setup disables the info button again.
        btn_InfoDialog_.interactable    = false;
        go_GoButton_.active             = false;
    }

    public void info_dialog()
    {
        // If transit finds a scene to jump to, only the mode-select sound plays and no dialog
        // opens.
        if (transit(get_reward_mission_id_))
        {
            SoundPlayer.PlaySe("SD_MODE_SELECT");
            return;
        }

        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        // null means "open no dialog". Only Clear_ leaves it null, running the reward callback
        // instead. None_ reaches default and opens a dialog with an empty title.
        string  message = null;

        switch (info_dialog_stat_)
        {
            case E_INFO_DIALOG_STAT.New_:
                message = "新しく追加された課題です。";
                break;
            case E_INFO_DIALOG_STAT.Normal_:
                message = "クリアを目指しましょう。";
                break;
            case E_INFO_DIALOG_STAT.Clear_:
                get_reward_delegate_func_(get_reward_delegate_id_, get_reward_start_date_);
                break;
            case E_INFO_DIALOG_STAT.Got_:
                message = "クリア済の課題です。";
                break;
            case E_INFO_DIALOG_STAT.AchievementNew_:
                message = "新しく追加されたアチーブメントです。";
                break;
            case E_INFO_DIALOG_STAT.AchievementGot_:
                message = "クリアしたアチーブメントです。";
                break;
            default:
                message = string.Empty;
                break;
        }

        if (message != null)
        {
            Dialog  dialog  = Dialog.Create(gameObject);
            dialog.SetTitle(message);
            dialog.SetMessage(text_title_.text+"\n"+text_item_.text);
            dialog.AddButtonSetOK();
        }
    }
    /// <summary>
    /// Returns true once it has found a target scene name, even if the root has no Wanted component
    /// to carry out the jump. It returns false for mission id 0, for states other than New_ and
    /// Normal_, and for targets without a scene.
    /// </summary>
    private bool transit(uint mission_id)
    {
        if (mission_id == 0)
        {
            return false;
        }
        if (info_dialog_stat_ != E_INFO_DIALOG_STAT.New_ && info_dialog_stat_ != E_INFO_DIALOG_STAT.Normal_)
        {
            return false;
        }

        // Looks up the stored field rather than the parameter; info_dialog passes that same field,
        // so the two match.
        QmaTableTypes.SpecialMissionDetail smd = Master.SpecialMissionAccessor.Find(get_reward_mission_id_);

        string scene_name = string.Empty;
        object scene_parameter = null;
        switch (smd.transition_target)
        {
            case QmaEnums.TransitionTarget.None:
                break;
            case QmaEnums.TransitionTarget.GachaTop:
                // The static focus is set before the scene change so the gacha page opens on the
                // Kiseki layout.
                GachaSelect2.forcusLayoutType = QmaEnums.GachaLayoutType.Kiseki;
                /// 奇跡ガチャにフォーカスをあわせる
                scene_name = "GachaSelect2";
                break;
            case QmaEnums.TransitionTarget.WorldMap:
                var paramater = new System.Collections.Hashtable();
                paramater.Add("openList", true);
                scene_parameter = paramater;
                scene_name = "WorldMap";
                break;
            case QmaEnums.TransitionTarget.FragmentsComposition:
                scene_name = "FragmentsComposition";
                break;
            case QmaEnums.TransitionTarget.WeaponComposition:
                scene_name = "WeaponComposition";
                break;
            case QmaEnums.TransitionTarget.WeeklyDungeonTop:
                scene_name = "SpecialDungeonTop";
                break;
            case QmaEnums.TransitionTarget.WiseMansTrial:
                scene_name = "Dictionary";
                break;
            case QmaEnums.TransitionTarget.ScenarioTop:
                var parameter = new System.Collections.Hashtable();
                parameter.Add("moveScene", CharaList.MoveScene.FragmentsStory);
                scene_parameter = parameter;
                scene_name = "CharaList";
                break;
            case QmaEnums.TransitionTarget.CharacterSelect:
                var paramater_c = new System.Collections.Hashtable();
                paramater_c.Add("moveScene", CharaList.MoveScene.CharaEquip);
                scene_parameter = paramater_c;
                scene_name = "CharaList";
                break;
            case QmaEnums.TransitionTarget.Market:
                scene_name = "ShopChange";
                break;
        }

        // An empty name covers TransitionTarget.None and any target not listed above; returning
        // false sends the caller on to the message dialog.
        if (scene_name.CompareTo(string.Empty) == 0)
        {
            return false;
        }

        // Climbs to the topmost transform, since the Wanted component that performs the scene
        // change is looked up on the root object.
        Transform wanted = transform;
        for (;wanted.parent != null; wanted = wanted.parent) { }
        
        var wanted_obj = wanted.gameObject;
        if (wanted_obj != null)
        {
            var wanted_script = wanted_obj.GetComponent<Wanted>();
            if (wanted_script != null)
            {
                wanted_script.TransitScene(scene_name, scene_parameter);
            }
        }
        return true;
    }

    public void SetQmaSpecialMissionData( QmaSpecialMissionData qsmd, bool is_new, Color cleared_color, GetRewardDelegate get_reward_func, string waitTips )
    {
        icon_New_.SetActive( is_new );

        bool    bFinished = false;
        bool    bReceived = false;

        /// もらった
        icon_Got_.SetActive(false);

        // With need_cnt 0 this is always true, so such a mission counts as finished.
        if (qsmd.need_cnt <= qsmd.cnt)
        {
            bFinished = true;
            // 終了済み
            if( qsmd.get_reward )
            {
                if (icon_Got_ != null)
                {
                    icon_Got_.SetActive(true);
                }
                bReceived = true;
            }
        }

        text_Count_.text    = qsmd.cnt.ToString()+"/"+qsmd.need_cnt.ToString();
        if (qsmd.need_cnt > 0)
        {
            // Integer math on uint: cnt 7 and need_cnt 20 give 700 / 20 = 35, shown as "35%" with
            // fill 0.35. A cnt above need_cnt gives more than 100, and cnt * 100 wraps once cnt
            // exceeds about 42.9 million.
            uint    rate    = (qsmd.cnt *100) / qsmd.need_cnt;
            text_CountRate_.text = rate.ToString() + "%";
            img_CountRage_.fillAmount   = ((float)rate) / 100.0f;
        }
        else
        {
            text_CountRate_.text = "-%";
            img_CountRage_.fillAmount = 0.0f;
        }
        text_day_.text      = qsmd.end_date+" まで";

        QmaTableTypes.SpecialMissionDetail
        sm = Master.SpecialMissionAccessor.Find(qsmd.mission_id);
        text_title_.text = sm.name;
        // Copied into a local so the click handler passes this row's schedule id.
        uint scid = qsmd.schedule_id;
        if( qsmd.need_cnt<=qsmd.cnt && !qsmd.get_reward )
        {
            go_GetButton_.SetActive(true);
            btn_GetButton_.onClick.AddListener( () => { get_reward_func(scid, qsmd.start_date); } );
        }
        else
        {
            go_GetButton_.SetActive( false );
        }

        // Applies the locked look with the tips text. The next block sets the go button's active
        // state again in both branches, so that block decides its final visibility.
        if (waitTips != null)
        {
            go_GoButton_.SetActive(true);
            Button btn  = go_GoButton_.transform.Find( "Button" ).gameObject.GetComponent<Button>();
            Utils.SetLockedButton( btn, waitTips );
        }

        // The go button appears only for unfinished missions that have a transition target;
        // clicking it runs info_dialog, which then tries transit.
        if( qsmd.need_cnt > qsmd.cnt && sm.transition_target != QmaEnums.TransitionTarget.None)
        {
            go_GoButton_.SetActive(true);
            btn_GoButton_.onClick.AddListener(info_dialog);
        }
        else
        {
            go_GoButton_.SetActive( false );
        }

        QmaTableTypes.SpecialMissionRewardDetail
        sr  = Master.SpecialMissionRewardAccessor.Find( qsmd.reward_id, 1 );
        text_item_.text = RewardUtils.GetRewardName(sr.category_type, sr.category_id)+"×"+sr.num;
        if(bReceived)
        {
            text_item_.color = cleared_color;
        }

        Thumbnail.Factory.CreateRewardThumbnail(ts_ItemThumbnail_pos_, sr.category_type, sr.category_id, 0, sr.num);

        // Received outranks finished, which outranks new; a finished but unclaimed mission becomes
        // Clear_, so info_dialog triggers the reward.
        if (bReceived)
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.Got_;
        }
        else if (bFinished)
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.Clear_;
        }
        else if(is_new)
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.New_;
        }
        else
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.Normal_;
        }

        // Kept for info_dialog and transit, which run later on button clicks.
        get_reward_delegate_func_   = get_reward_func;
        get_reward_delegate_id_     = scid;
        get_reward_mission_id_      = qsmd.mission_id;
        get_reward_start_date_      = qsmd.start_date;
    }

    /// <summary>
    /// Achievements have no end date and send an empty start date. This leaves
    /// get_reward_mission_id_ untouched, so at its default 0 transit never jumps for an achievement
    /// row.
    /// </summary>
    public void SetQmaAchievementData(AchievementPage.AchievementListInfo _data, bool _bNew, GetRewardDelegate _rewardDelegate)
    {
        icon_New_.SetActive(_bNew);

        bool bFinished = false;
        bool bReceived = false;

        /// もらった
        icon_Got_.SetActive(false);

        if (_data.needCountNum <= _data.countNum)
        {
            bFinished = true;
            // 終了済み
            if (_data.receivedReward)
            {
                if (icon_Got_ != null)
                {
                    icon_Got_.SetActive(true);
                }
                bReceived = true;
            }
        }

        text_Count_.text    = _data.countNum.ToString() + "/" + _data.needCountNum.ToString();
        if (_data.needCountNum > 0)
        {
            // Same percentage rule as for missions, in int: countNum 3 and needCountNum 4 give 300
            // / 4 = 75, shown as "75%".
            int rate = (_data.countNum * 100) / _data.needCountNum;
            text_CountRate_.text    = rate.ToString() + "%";
            img_CountRage_.fillAmount   = ((float)rate) / 100.0f;
        }
        else
        {
            text_CountRate_.text    = "-%";
            img_CountRage_.fillAmount = 0.0f;
        }
        text_day_.text      = "無期限";

        string missionName = _data.missionName;
        text_title_.text    = missionName;
        // The get button is shown only when the goal is met and the reward not yet taken; its
        // click listener is attached either way.
        go_GetButton_.SetActive(_data.needCountNum <= _data.countNum && !_data.receivedReward);
        uint scid = (uint)_data.achievementID;
        btn_GetButton_.onClick.AddListener( () => { _rewardDelegate(scid, string.Empty); } );

        // The reward comes through the achievement's own reward_id, not directly from the list
        // entry.
        QmaTableTypes.AchievementDetail ad = Master.AchievementAccessor.Find((uint)_data.achievementID);
        QmaTableTypes.AchievementRewardDetail sr  = Master.AchievementRewardAccessor.Find( ad.reward_id, 1);

        text_item_.text    = RewardUtils.GetRewardName(sr.category_type, sr.category_id)+"×"+sr.num;

        ///▼  画像を作る
        Thumbnail.Factory.CreateRewardThumbnail(ts_ItemThumbnail_pos_, sr.category_type, sr.category_id, 0, sr.num);

        // Same priority as missions, but using the achievement-specific New and Got states; a
        // finished, unclaimed achievement shares Clear_.
        if (bReceived)
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.AchievementGot_;
        }
        else if (bFinished)
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.Clear_;
        }
        else if (_bNew)
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.AchievementNew_;
        }
        else
        {
            info_dialog_stat_ = E_INFO_DIALOG_STAT.Normal_;
        }

        get_reward_delegate_func_   = _rewardDelegate;
        get_reward_delegate_id_     = scid;
        get_reward_start_date_      = string.Empty;
        btn_InfoDialog_.interactable    = false;
    }

    /// <summary>
    /// The frame's button is controlled separately from the get and go buttons, which the
    /// single-argument overload handles.
    /// </summary>
    public void SetButtonEnabled(bool _bEnabled, bool _bFrameEnabled)
    {
        Transform trans = transform.Find("frame");
        if (trans != null)
        {
            Button btn = trans.gameObject.GetComponent<Button>();
            if(btn != null)
            {
                btn.enabled = _bFrameEnabled;
            }
        }

        SetButtonEnabled(_bEnabled);
    }

    public void SetButtonEnabled(bool _bEnabled)
    {
        // Paths are relative to this row; a missing child or Button is skipped silently. The
        // Button component's enabled flag is changed, not interactable.
        Transform trans = transform.Find("frame/getButton/Button");
        if (trans != null)
        {
            Button btn = trans.gameObject.GetComponent<Button>();
            if(btn != null)
            {
                btn.enabled = _bEnabled;
            }
        }
        trans = transform.Find("frame/goButton/Button");
        if (trans != null)
        {
            Button btn = trans.gameObject.GetComponent<Button>();
            if(btn != null)
            {
                btn.enabled = _bEnabled;
            }
        }
    }
}
