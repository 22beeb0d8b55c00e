/*
 * Login bonus scene. It reads the bonus ID from the scene argument and finds the matching cached
 * bonus. It then loads a per-ID background with a default fallback, shows the period and the
 * reward icons, and hands off to the base `Start`. `SetBonusData` must run before `SetItemIcon`,
 * because the chain layout reads the cached `Step`. The first tap on the cover button opens the
 * reward dialog and plays the get effect, and after 0.75 seconds a "next" tip appears. Because the
 * first tap clears the bonus data, the next tap exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// シーン：ログボMV
/// </summary>
public class LoginBonus : MyPageSceneBase
{
    /// <summary>
    /// Chosen in `SetItemIcon`: a master `step` of 1 gives `Bulk`, and any other value gives
    /// `Chain`.
    /// </summary>
    private enum LoginBonusType
    {

        Chain,          //連続系
        Bulk            //全取得系
    }
    [SerializeField] private TextMeshProUGUI _periodText = null;      // 期間表示
    [SerializeField] private RectTransform _bgParent = null;
    [SerializeField] private RectTransform _itemIconsParent = null;
    [SerializeField] private Button _screenCoverButton = null;
    [SerializeField] private Animator _itemIconAdjuster = null;       // アイコンを調整するAnimator
    [SerializeField] private GameObject _cursor = null;
    [SerializeField] private TextMeshProUGUI _tipsText = null;

    /// <summary>
    /// Created lazily in `LoadBg` and disposed in `OnDestroy`.
    /// </summary>
    private AbDeferredSetup _abDeferrdSetup = null;

    /// <summary>
    /// Filled once in `Awake` from the child nodes; rewards are assigned by index, so more rewards
    /// than nodes throws `ArgumentOutOfRangeException`.
    /// </summary>
    private List<LoginBonusNode> _itemIconList = new List<LoginBonusNode>();

    /// <summary>
    /// Non-null means the reward is not yet claimed; `OnTap` nulls it so that the next tap exits.
    /// </summary>
    private IList _loginBonusData = null;
    /// <summary>順次進行型かボーナス型か</summary>
    private LoginBonusType _loginBonusType;
    /// <summary>ゲットしたログインボーナスのキャッシュ</summary>
    private QmaLoginBonusListInstanceData _loginBonusCache;
    /// <summary>
    /// Stays 0 when `sceneArg` is not a `Hashtable`.
    /// </summary>
    private uint _loginBonusId;                                      // PCからのシーン変更用キー


    #region unity function

    protected new void Awake()
    {
        base.Awake();
        LeaveParentDisp = true;
        // Hides every existing child of the background parent before `LoadBg` instantiates the
        // loaded background there.
        for (int i = 0; i < _bgParent.childCount; i++)
        {
            _bgParent.GetChild(i).gameObject.SetActive(false);
        }
        LoginBonusNode[] itemArray = _itemIconsParent.GetComponentsInChildren<LoginBonusNode>();
        for (int i = 0; i < itemArray.Length; i++)
        {
            _itemIconList.Add(itemArray[i]);
        }
        _periodText.gameObject.SetActive(false);
        _cursor.SetActive(false);
    }

    new void OnDestroy()
    {
        base.OnDestroy();
        if (_abDeferrdSetup != null)
        {
            _abDeferrdSetup.Dispose();
            _abDeferrdSetup = null;
        }
    }

    protected override IEnumerator Start()
    {
        // Runs first because every later step is keyed on the ID.
        SetLoginBonusID();

        SetBonusData();
        yield return LoadBg();
        SetPeriod();
        SetItemIcon();
        _screenCoverButton.onClick.AddListener(OnTap);

        SoundPlayer.PlaySe("SD_LOGIN_BONUS1");

        yield return base.Start();
    }
    #endregion

    private void SetLoginBonusID()
    {
        // A non-`Hashtable` argument is ignored without exiting. A missing key calls `Exit`, but
        // `Start` still runs its remaining steps.
        Hashtable ht = userData.sceneArg as Hashtable;
        if (ht != null)
        {
            if (ht.ContainsKey("loginBonusId"))
            {
                // The unboxing cast requires the stored value to be a boxed `uint`; any other type
                // throws `InvalidCastException`.
                _loginBonusId = (uint)ht["loginBonusId"];
            }
            else
            {
                Exit();
            }
        }
    }

    /// <summary>
    /// ローディング
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadBg()
    {
        if (_abDeferrdSetup == null)
        {
            _abDeferrdSetup = new AbDeferredSetup();
        }
        // For ID 12 the bundle name is "bonusid_12" and the asset path ends in
        // "BonusID_12/LoginBonusBg_12.prefab".
        string abname = string.Format("BonusID_{0}", _loginBonusId).ToLower();
        yield return StartCoroutine(_abDeferrdSetup.CoRead(abname));
        string path = string.Format("Assets/BundleDeferred/LoginBonus/BonusID_{0}/LoginBonusBg_{1}.prefab", _loginBonusId, _loginBonusId);
        GameObject obj = null;
        if (AssetBundleManager.ContainsResource(abname, path))
        {
            var req = AssetBundleManager.CreateResourceAsync<GameObject>(abname, path);
            // Polls once per frame until the async load completes.
            yield return new WaitWhile(
                () =>
                {
                    return !req.isDone;
                }
            );
            obj = req.GetAsset<GameObject>();
        }
        // The default background is used when the bundle lacks the prefab or the load returned
        // nothing.
        if (obj == null)
        {
            obj = AbUtil.CreateResourceDefault<GameObject>("SceneData/LoginBonus/LoginBonusBg_default/LoginBonusBg_default.prefab");
        }
        GameObject bg = GameObject.Instantiate(obj, _bgParent) as GameObject;
        bg.SetActive(true);
    }

    /// <summary>期間を表示する</summary>
    private void SetPeriod()
    {
        QmaTableTypes.LoginBonusDetail detail = Master.LoginBonusAccessor.Find(_loginBonusId);
        // An end year of exactly 2999 hides the period label; any other year shows the start and
        // end dates.
        if (detail.end_date.Year == 2999)
        {
            _periodText.gameObject.SetActive(false);
            _periodText.text = string.Empty;
        }
        else
        {
            _periodText.gameObject.SetActive(true);
            _periodText.text = Master.StringAccessor.GetFormat("LOGIN_BONUS_PERIOD_FORMAT", detail.start_date.Year, detail.start_date.Month, detail.start_date.Day, detail.end_date.Year, detail.end_date.Month, detail.end_date.Day);
        }
    }

    /// <summary>アイコンをセット</summary>
    private void SetItemIcon()
    {
        QmaTableTypes.LoginBonusDetail bonusDetail = Master.LoginBonusAccessor.Find(_loginBonusId);
        List<QmaTableTypes.LoginBonusRewardDetail> rewardDetailList = Master.LoginBonusRewardAccessor.FindLoginBonusToRewardId(bonusDetail.reward_id);

        _itemIconAdjuster.gameObject.SetActive(true);
        // The animator receives the reward count, e.g. 5 rewards set "num" to 5.
        _itemIconAdjuster.SetInteger("num", rewardDetailList.Count);
        for (int i = 0; i < rewardDetailList.Count; i++)
        {
            _itemIconList[i].item = rewardDetailList[i];
        }
        if (bonusDetail.step == 1)
        {
            //全取得
            _loginBonusType = LoginBonusType.Bulk;

            for (int i = 0; i < rewardDetailList.Count; i++)
            {
                _itemIconList[i].hideDate = true;

            }
        }
        else
        {
            //連続
            _loginBonusType = LoginBonusType.Chain;
            // Marks the icons before the current step as complete; Step 3 marks indices 0 and 1,
            // and index 2 gets the effect on tap.
            for (int i = 0; i < _loginBonusCache.Step - 1; i++)
            {
                _itemIconList[i].complate = true;
            }
        }
        _cursor.SetActive(true);
    }

    /// <summary>報酬IDを元にログインボーナスのデータをキャッシュから取得する</summary>
    private void SetBonusData()
    {
        // `List.Find` returns null when no entry matches, and the next line would then throw.
        _loginBonusCache = ResponseCacheBase<LoginBonusListTypeCache>.Instance.List.Find((cache) => cache.LoginBonusID == _loginBonusId);
        _loginBonusData = _loginBonusCache.Bonus;
    }

    /// <summary>アイテム取得ダイアログを表示する</summary>
    private void OnTap()
    {
        if (_loginBonusData != null)
        {
            _cursor.SetActive(false);
            SingletonBehaviour<RewardDialog>.Instance.Create(_loginBonusData, true, null);
            _loginBonusData = null;
            SoundPlayer.PlaySe("SD_MODE_SELECT");

            if (_loginBonusType == LoginBonusType.Chain)
            {
                // `Step` is 1-based, so Step 3 plays the effect on index 2.
                _itemIconList[(int)_loginBonusCache.Step - 1].PlayGetEffect();
            }
            else if (_loginBonusType == LoginBonusType.Bulk)
            {
                for (int i = 0; i < _itemIconList.Count; i++)
                {
                    _itemIconList[i].PlayGetEffect();
                }
                _cursor.SetActive(false);
            }
            else
            {
                //放置
            }
            SoundPlayer.PlaySe("SD_GET1");
            StartCoroutine(CoShowGoToNext());
        }
        else
        {
            // Stops any coroutine started under the name "CoFocusNextBonus" before leaving the
            // scene.
            StopCoroutine("CoFocusNextBonus");
            Exit();
        }
    }

    private IEnumerator CoShowGoToNext()
    {
        // Delays the cursor and tip so they appear after the get effect starts.
        yield return new WaitForSeconds(0.75f);
        _cursor.SetActive(true);
        _tipsText.text = Master.StringAccessor.Get("LOGIN_BONUS_GO_TO_NEXT");
    }
}
