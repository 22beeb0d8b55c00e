/*
 * Runs one slot of a paired base/material picker. Tapping a thumbnail opens a FragmentsList
 * chooser that matches _listType. The picked serial IDs are stored in _selectSerialIds and drawn
 * into thumbnails built from the children of _thumbnailParent. Two windows are linked through
 * otherWindow: a material window ignores taps until its partner has a selection, and it uses the
 * partner's selectSerialId as the base to match. Focus moves between the pair by toggling the
 * cursor and help text. Picks and removals are reported through the select and remove callbacks.
 * Awake creates the FragmentsList, so it must run before any chooser can open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Thumbnail;

// サポーターエクスチェンジ 素材選択枠
public class FragmentsSelectWindow : MonoBehaviour
{
    /// <summary>
    /// 選択種別
    /// </summary>
    enum ListType
    {
        CombineBase,     // 継承
        CombineMaterial, // 素材
        LimitBreakBase,  // 限界突破
        LimitBreakMaterial,  // 素材
    }

    /// <summary>
    /// アラート種別
    /// </summary>
    enum AlertType
    {
        Rarity,  // レア度
        Level,   // Lvが2以上
        Rank,    // 限界突破素材
    }

    [SerializeField] Canvas _canvas;
    [SerializeField] RectTransform _thumbnailParent;
    [SerializeField] Button _removeButton;
    [SerializeField] GameObject _objHelpText;
    [SerializeField] GameObject _objCursor;
    [SerializeField] Sprite _emptySlotSprite;
    [SerializeField] ListType _listType;

    /// <summary>サムネ選択時のコールバック</summary>
    public delegate void OnFragmentsSelectCallback();
    /// <summary>
    /// Invoked after each pick that a chooser reports, once the thumbnails already show the new
    /// selection.
    /// </summary>
    OnFragmentsSelectCallback _selectCallback;
    public OnFragmentsSelectCallback selectCallback
    {
        set
        {
            _selectCallback = value;
        }
    }

    /// <summary>解除時のコールバック</summary>
    public delegate void OnRemoveCallback();
    /// <summary>
    /// Invoked from RemoveFragments, which also runs at the start of every SetThumbnail, so it
    /// fires on each pick as well as on an explicit removal.
    /// </summary>
    OnRemoveCallback _removeCallback;
    public OnRemoveCallback removeCallback
    {
        set
        {
            _removeCallback = value;
        }
    }

    /// <summary>選択シリアルID（単一選択）</summary>
    List<ulong> _selectSerialIds = new List<ulong>();
    public List<ulong> selectSerialIds
    {
        get
        {
            return _selectSerialIds;
        }
    }

    /// <summary>
    /// Serial ID 0 means "nothing selected" throughout this class; when several IDs are selected,
    /// only the first is returned.
    /// </summary>
    public ulong selectSerialId
    {
        get
        {
            return _selectSerialIds.Count == 0 ? 0 : _selectSerialIds[0];
        }
    }

    /// <summary>
    /// Links the partner window. Without it, a material window never gets a base ID, so its
    /// coroutines exit at once.
    /// </summary>
    public FragmentsSelectWindow otherWindow
    {
        set
        {
            _otherWindow = value;
        }
    }


    bool _isFocus;
    public bool isFocus
    {
        set
        {
            SetFocus(value);
        }
        get
        {
            return _isFocus;
        }
    }

    // 素材枠であるか
    bool _isMaterialWindow
    {
        get
        {
            return _listType == ListType.CombineMaterial || _listType == ListType.LimitBreakMaterial;
        }
    }

    public bool isSelected
    {
        get
        {
            return _selectSerialIds.Count == 0 ? false : true;
        }
    }

    List<FragmentsThumbnail> _thumbnailList = new List<FragmentsThumbnail>();
    FragmentsSelectWindow _otherWindow;

    // ---------------------------------------------
    // private methods 
    // ---------------------------------------------
    void Awake()
    {
        // Applies the stored focus value to the cursor and help text before the first frame.
        SetFocus(_isFocus);
        if (_removeButton != null)
        {
            _removeButton.interactable = false;
        }

        // Created in Awake rather than Start, so SetStackScene, which does nothing while this is
        // null, works for any caller running after Awake.
        _fragmentsList = Thumbnail.FragmentsList.Create(_canvas.transform);
    }

    void Start()
    {
        // One thumbnail is made per child, so the child count fixes how many serial IDs
        // SetThumbnail can display and the count passed to CoSelectCombineSozai.
        for (int i = 0; i < _thumbnailParent.childCount; ++i)
        {
            var child = _thumbnailParent.GetChild(i);
            FragmentsThumbnail fragmentsThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(child, Thumbnail.Factory.ThumbnailSize.Normal);
            fragmentsThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
            _thumbnailList.Add(fragmentsThumbnail);

            fragmentsThumbnail.onTap.AddListener(_ => {
                OnTapThumbnail();
            });
        }

        if (_removeButton != null)
        {
            _removeButton.onClick.AddListener(() =>
            {
                OnTapRemoveButton();
            });
        }
    }

    private Thumbnail.FragmentsList _fragmentsList = null;

    void OnTapRemoveButton()
    {
        RemoveFragments();

        // A material partner is cleared too, while a base partner is left alone by
        // RemoveFragmentsWithCheckMaterialWindow. Focus then returns to this window.
        if (_otherWindow != null)
        {
            _otherWindow.RemoveFragmentsWithCheckMaterialWindow();
            isFocus = true;
            _otherWindow.isFocus = false;
        }
    }

    /// <summary>解除</summary>
    public void RemoveFragments()
    {
        for (int i = 0; i < _thumbnailList.Count; ++i)
        {
            _thumbnailList[i].buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
        }

        _selectSerialIds.Clear();
        if (_removeButton != null)
        {
            _removeButton.interactable = false;
        }

        // 他との連結解除
        if (_removeCallback != null)
            _removeCallback();
    }

    /// <summary>素材サムネの解除</summary>
    public void RemoveFragmentsWithCheckMaterialWindow()
    {
        // Only material windows clear here, which lets callers invoke it on the partner without
        // wiping a base selection.
        if (!_isMaterialWindow)
        {
            return;
        }

        RemoveFragments();
    }


    void OnTapThumbnail()
    {
        // 素材を選択しようとしている時に他の継承枠が未選択だった場合にまず継承を選択させる。
        if (_isMaterialWindow)
        {
            if (_otherWindow != null)
            {
                if (_otherWindow.selectSerialId == 0)
                {
                    return;
                }
            }
        }

        // もう片方の選択を外しておく。
        if (_otherWindow != null)
        {
            _otherWindow.isFocus = false;
        }

        isFocus = true;

        switch (_listType)
        {
            case ListType.CombineBase:
                StartCoroutine(CoSelectCombineBase());
                break;

            case ListType.CombineMaterial:
                StartCoroutine(CoSelectCombineMaterial());
                break;

            case ListType.LimitBreakBase:
                StartCoroutine(CoSelectLimitBreakBase());
                break;

            case ListType.LimitBreakMaterial:
                StartCoroutine(CoSelectLimitBreakMaterial());
                break;
        }
    }

    /// <summary>「Aの継承先を選択」</summary>
    IEnumerator CoSelectCombineBase()
    {
        // Passes the current selection (0 when empty) to the chooser; the second lambda does
        // nothing here.
        yield return _fragmentsList.CoSelectCombineBase(selectSerialId, serialId =>
        {
            SetThumbnail(new List<ulong> { serialId });

            if (_selectCallback != null)
            {
                _selectCallback();
            }
        },
        serialId =>
        {
        });

        // Runs after the chooser coroutine ends, whether or not a pick was made. It only moves
        // focus when this window now holds a serial ID.
        FocusOtherWindowWithCheckMaterial();    // もう片方の継承が未選択だったら選択を移す
    }

    /// <summary>Xの素材を選択する
    /// Xに関連する素材を閲覧してYを選択する。
    /// </summary>
    IEnumerator CoSelectCombineMaterial()
    {
        ulong id = 0;
        if (_otherWindow != null)
        {
            id = _otherWindow.selectSerialId;
        }

        // A material choice needs the partner's base ID; with none selected, the chooser is never
        // opened.
        if (id == 0)
        {
            yield break;
        }

        // Passes the slot count alongside the current selections, matching the number of
        // thumbnails SetThumbnail can fill.
        yield return _fragmentsList.CoSelectCombineSozai(id, _selectSerialIds, _thumbnailList.Count, serialIds =>
        {
            SetThumbnail(serialIds);

            if (_selectCallback != null)
            {
                _selectCallback();
            }
        },
        serialId =>
        {
        });
    }

    /// <summary>「Aの限界突破先を選択」</summary>
    IEnumerator CoSelectLimitBreakBase()
    {
        yield return _fragmentsList.CoSelectLimitBreakBase(selectSerialId, serialId =>
        {
            // 素材枠を解除
            if (_otherWindow != null)
            {
                _otherWindow.RemoveFragmentsWithCheckMaterialWindow();
            }
            SetThumbnail(new List<ulong> { serialId });

            if (_selectCallback != null)
            {
                _selectCallback();
            }
        },
        serialId =>
        {
        });

        FocusOtherWindowWithCheckMaterial();    // もう片方の継承が未選択だったら選択を移す
    }

    /// <summary>Xの素材を選択する
    /// Xに関連する素材を閲覧してYを選択する。
    /// </summary>
    IEnumerator CoSelectLimitBreakMaterial()
    {
        ulong id = 0;
        if (_otherWindow != null)
        {
            id = _otherWindow.selectSerialId;
        }

        if (id == 0)
        {
            yield break;
        }

        // No slot count is passed here, so returned lists need to stay within the thumbnail count,
        // because SetThumbnail indexes _thumbnailList by position.
        yield return _fragmentsList.CoSelectLimitBreakSozai(id, _selectSerialIds, serialIds =>
        {
            SetThumbnail(serialIds);

            if (_selectCallback != null)
            {
                _selectCallback();
            }
        },
        serialId =>
        {
        });
    }

    /// <summary>
    /// Called after a base pick. A material window never hands focus on. A base window that now has
    /// a selection drops its focus, and gives focus to the partner only if the partner is still
    /// empty.
    /// </summary>
    void FocusOtherWindowWithCheckMaterial()
    {
        if (_isMaterialWindow)
        {
            return;
        }

        if (_otherWindow != null)
        {
            if (selectSerialId != 0)
            {
                if (!_otherWindow.isSelected)
                {
                    _otherWindow.isFocus = true;
                }
                isFocus = false;
            }
        }
    }

    void SetThumbnail(List<ulong> serialIds)
    {
        _selectSerialIds.Clear();

        // Resets every slot, disables the remove button and fires the remove callback before the
        // new list is applied.
        RemoveFragments();

        // For a ulong, serialIds[0] <= 0 can only mean 0; an empty list or one that starts with 0
        // leaves the window cleared.
        if (serialIds.Count == 0 || serialIds[0] <= 0)
        {
            return;
        }

        // The window keeps the caller's list object itself as its selection.
        _selectSerialIds = serialIds;

        // Slot i shows serialIds[i], so the list must not be longer than _thumbnailList.
        for (int i = 0; i < serialIds.Count; ++i)
        {
            var instanceData = ResponseCacheBase<FragmentsCache>.Instance.Find(serialIds[i]);
            _thumbnailList[i].buttonState = Thumbnail.FragmentsThumbnail.ButtonState.EquipSlot;

            _thumbnailList[i].SetFromInstance(instanceData);

        }
        if (_removeButton != null)
        {
            _removeButton.interactable = true;
        }
    }

    /// <summary>フォーカスON/OFF</summary>
    void SetFocus(bool focus)
    {
        _objCursor.gameObject.SetActive(focus);
        _objHelpText.gameObject.SetActive(focus);
    }

    /// <summary>
    /// スタック機構のシーンを設定.
    /// 下位画面で手に入れた情報のレスポンスが返ってくる前にダイアログを閉じる操作をされると落ちる対策.
    /// </summary>
    public void SetStackScene(MyPageSceneBase scene)
    {
        // Returns quietly when called before Awake has created the list.
        if (_fragmentsList == null) return;
        _fragmentsList.SetStackScene(scene);
    }


    public bool CheckAlert(ref string reason)
    {
        // Maps each alert type to its master-data message; only the types found in the selection
        // are emitted.
        Dictionary<AlertType, string> table = new Dictionary<AlertType, string>()
        {
            {AlertType.Rarity, Master.StringAccessor.Get( "FRAGMENTS_MERGE_ALERT_RARITY") },
            {AlertType.Level, Master.StringAccessor.Get( "FRAGMENTS_MERGE_ALERT_LEVEL") },
            {AlertType.Rank, Master.StringAccessor.Get( "FRAGMENTS_MERGE_ALERT_RANK") },
        };

        List<AlertType> alert = new List<AlertType>();
        // Each type is recorded once, however many fragments trigger it. Example: a Rare, level-1,
        // rank-0 fragment plus a level-3 fragment gives Rarity and Level but not Rank.
        for (int i = 0; i < _selectSerialIds.Count; ++i)
        {
            var instanceData = ResponseCacheBase<FragmentsCache>.Instance.Find(_selectSerialIds[i]);
            if ((int)instanceData.Detail.rarity >= (int)QmaEnums.Rarity.Rare && !alert.Contains(AlertType.Rarity))
            {
                alert.Add(AlertType.Rarity);
            }

            if (instanceData.Level >= 2 && !alert.Contains(AlertType.Level))
            {
                alert.Add(AlertType.Level);
            }
            if (instanceData.Rank > 0 && !alert.Contains(AlertType.Rank))
            {
                alert.Add(AlertType.Rank);
            }
        }

        StringBuilder sb = new StringBuilder();
        // Messages follow the dictionary's enumeration order, one per line, each with a trailing
        // newline.
        foreach (var row in table)
        {
            if (!alert.Contains(row.Key))
            {
                continue;
            }

            sb.Append(row.Value).AppendLine();
        }
        reason = sb.ToString();
        // Returns true when at least one alert applies; reason is overwritten even when no alert
        // applies.
        return alert.Count == 0 ? false : true;
    }

    /// <summary>
    /// 素材選択の場合以外はすべてリロードする。
    /// 素材選択時は選択需要があるので再取得しない。
    /// </summary>
    public void ReloadThumbnail()
    {
        if (_isMaterialWindow)
        {
            return;
        }

        // 素材じゃなかったら上書き。
        for (int i = 0; i < _thumbnailList.Count; ++i)
        {
            var thumbnail = _thumbnailList[i];
            var instanceData = thumbnail.instanceData;
            // Looks up the latest cached data by the slot's current serial; a slot with no cache
            // entry keeps its old display.
            var changeInstanceData = ResponseCacheBase<FragmentsCache>.Instance.Find(instanceData.SerialId);
            if (changeInstanceData == null)
            {
                continue;
            }

            thumbnail.SetFromInstance(changeInstanceData);
        }
    }


}
