/*
 * Builds the party editing screen. On Start it clones a template panel once for each deck entry in
 * the character cache. It names the clones "CharaPanel1", "CharaPanel2" and so on, and every later
 * step finds a panel by that name under the template's parent. Each panel's face and info buttons
 * open a sub scene (character list or character detail) for that slot, and tapGuard lets only one
 * sub scene open at a time; all avatars are hidden while it is open. When a sub scene ends, the
 * deck is read again and compared slot by slot with backupDeck, a snapshot taken after the
 * previous build, so only what changed is rebuilt before the snapshot is refreshed. The cycle
 * button picks one entry of infoTypeList and pushes it to every panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Thumbnail;
using static ObjNullChecker;
using GameObjectExtensions;

/// <summary>
/// 編成（エディタ）.
/// </summary>
public class PartyEdit : MyPageSceneBase
{
    /// <summary>
    /// 情報タイプのパッケージクラス.
    /// </summary>
    public struct InfoTypePackage
    {
        /// <summary>
        /// Name is the label on the cycle button. The other three fields set the info type for
        /// fragment thumbnails, the weapon thumbnail and the panel's character text; a
        /// CharaInfoType of None hides that text in PartyEditPanel.OnTapCycle.
        /// </summary>
        public string Name;
        public FragmentsInfoType FragmentsType;
        public WeaponInfoType WeaponType;
        public CharaInfoType CharaInfoType;
        public InfoTypePackage( string _name, FragmentsInfoType _fragmentsType, WeaponInfoType _weaponType, CharaInfoType _charaInfoType )
        {
            Name = _name;
            FragmentsType = _fragmentsType;
            WeaponType = _weaponType;
            CharaInfoType = _charaInfoType;
        }
    };
    // 入力要素の説明の選択肢
    private static List<InfoTypePackage> infoTypeList = new List<InfoTypePackage>(){
        new InfoTypePackage( "イラスト", FragmentsInfoType.None, WeaponInfoType.None, CharaInfoType.None),
        new InfoTypePackage( "全ステータス", FragmentsInfoType.StatusAll, WeaponInfoType.StatusAll, CharaInfoType.StatusAll),
        new InfoTypePackage( "HP", FragmentsInfoType.None , WeaponInfoType.StatusHp, CharaInfoType.StatusHP),
        new InfoTypePackage( "攻撃力", FragmentsInfoType.StatusAtk , WeaponInfoType.StatusAtk, CharaInfoType.StatusATK),
        new InfoTypePackage( "防御力", FragmentsInfoType.StatusDef , WeaponInfoType.None, CharaInfoType.StatusDEF),
        new InfoTypePackage( "行動力", FragmentsInfoType.None , WeaponInfoType.None, CharaInfoType.StatusTEC),
        new InfoTypePackage( "スキル", FragmentsInfoType.Skill , WeaponInfoType.Skill, CharaInfoType.None),
        new InfoTypePackage( "イベント・魔法", FragmentsInfoType.None , WeaponInfoType.Magic, CharaInfoType.None),
    };
    /// <summary>
    /// 情報タイプの名前リストを取得.
    /// </summary>
    /// <returns></returns>
    private string[] getInfoTypeNames()
    {
        // Names are added in list order, so button index i always stands for infoTypeList[i];
        // OnTapCycle relies on this when it indexes the list with the button's index.
        List<string> names = new List<string>();
        for(int i=0; i<infoTypeList.Count; ++i)
        {
            names.Add( infoTypeList[i].Name );
        }
        return names.ToArray();
    }

    /// <summary>
    /// Template panel. Its clones become siblings under the same parent, and the template itself is
    /// deactivated once cloning is done.
    /// </summary>
    [NotNull, SerializeField, Header("GameObject")]private GameObject nodeCharaPanel;
    [NotNull, SerializeField]private CycleButton cycleButton;

    public override void Exit()
    {
        Close();
        base.Exit();
    }

    public override void ExitWithWipe(ScreenInfo.WipePattern patern)
    {
        Close();
        base.ExitWithWipe(patern);
    }

    private void Close()
    {
    }

    void Awake()
    {
        base.Awake();
    }

    protected override IEnumerator Start()
    {
        // One panel is cloned per deck entry read here, so the panel count follows the deck size
        // at Start, while dispOffModel and dispOnModel assume PartyMax panels exist.
        var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;

        // パーティダミー作成 0123
        for (int i = 0; i < charaInstanceDataList.Count; ++i)
        {
            var instance = charaInstanceDataList[i];
            // Copied per iteration so each click lambda captures its own slot; a lambda capturing
            // i directly would see the loop's final value.
            var slotId = i;

            // コピー成
            var charaPanel = Instantiate(nodeCharaPanel);
            // Slot 0 becomes "CharaPanel1"; OnTapCycle, createCharaPanel and
            // dispOffModel/dispOnModel all rebuild this name from an index to find the panel.
            charaPanel.transform.name = charaPanel.name = "CharaPanel"+(i+1);
            // Passing false keeps the template's local position and scale instead of its world
            // transform.
            charaPanel.transform.SetParent(nodeCharaPanel.transform.parent, false);

            // Each button passes only the slot index; the handlers read the deck from the cache
            // again at tap time.
            var charaPanelScript = charaPanel.GetComponent<PartyEditPanel>();
            charaPanelScript.FaceButton.onClick.AddListener(() => {
                OnTapFaceIcon(slotId);
            });
            charaPanelScript.InfoButton.onClick.AddListener(() => {
                OnTapInfoIcon(slotId);
            });
        }
        // Hidden after the loop so that only the numbered copies stay visible.
        nodeCharaPanel.SetActive(false);

        // 編成パーティを構築
        createCharaPanel(charaInstanceDataList);
        
        // バックアップ更新
        updateBackupDeck(charaInstanceDataList);
        
        // ステータスウィンドウ
        createStatusWindow(charaInstanceDataList);

        // 情報を切り替えるボタン
        cycleButton.Initialize(0, getInfoTypeNames(), OnTapCycle);
        
        // The base Start runs after every panel, the backup and the cycle button are set up.
        yield return base.Start();
    }
    /// <summary>
    /// 情報を切り替えるボタンイベント
    /// </summary>
    /// <param name="_index"></param>
    void OnTapCycle(int _index)
    {
        // The deck is read fresh, and the panel for each index is looked up by name, so a panel
        // named for every deck index must exist.
        var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;
        var parent = nodeCharaPanel.transform.parent;
        for (int i = 0; i < charaInstanceDataList.Count; ++i)
        {
            var charaInstanceData = charaInstanceDataList[i];
            var panel = parent.Find("CharaPanel" + (i + 1)).gameObject;
            var charaPanelScript = panel.GetComponent<PartyEditPanel>();
            charaPanelScript.OnTapCycle( charaInstanceData, infoTypeList[_index] );
        }
    }
    /// <summary>
    /// サイクルボタンの状態を反映
    /// </summary>
    void reflectCycle()
    {
        // Unity's == also treats a destroyed component as null, so this also covers a cycle button
        // torn down with the scene.
        if(cycleButton == null)
        {
            return;
        }
        // Re-applies the current selection so thumbnails that were just rebuilt pick up the chosen
        // info type instead of their defaults.
        OnTapCycle( cycleButton.Index );
    }

    /// <summary>
    /// Number of panels that dispOffModel and dispOnModel walk.
    /// </summary>
    private readonly int PartyMax = 4;
    /// <summary>
    /// Snapshot of each slot after the last build; createCharaPanel compares it by index with the
    /// new deck, and updateBackupDeck replaces it afterwards.
    /// </summary>
    private List<BackupInfo> backupDeck = new List<BackupInfo>();
    /// <summary>
    /// バックアップデータ
    /// </summary>
    private class BackupInfo
    {
        /// <summary>
        /// Stays Invalid for an instance made with the default constructor.
        /// </summary>
        public QmaEnums.CharaId CharaId = QmaEnums.CharaId.Invalid;
        public EquipSet EquipSet;
        public FragmentsSet FragmentsSet;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BackupInfo()
        { }
        /// <summary>
        /// Stores new EquipSet and FragmentsSet objects built from the character's current sets, so
        /// the snapshot holds its own objects rather than the instance's.
        /// </summary>
        public BackupInfo(QmaCharacterInstanceData _charaInstanceData)
        {
            CharaId = _charaInstanceData.CharaId;
            EquipSet = new EquipSet(_charaInstanceData.EquipSet);
            FragmentsSet = new FragmentsSet(_charaInstanceData.GetFragmentsSet());
        }

        /// <summary>
        /// Equal when both refer to the same object (this includes both null). Unequal when only
        /// one is null. Otherwise CharaId, EquipSet and FragmentsSet must all match under their own
        /// != operators.
        /// </summary>
        public static bool operator ==( BackupInfo l, BackupInfo r )
        {
            if (object.ReferenceEquals(l, r)){
                return true;
            }
            // The casts to object use reference comparison, so this operator does not call itself.
            if ((object)l == null || (object)r == null){
                return false;
            }
            if (l.CharaId != r.CharaId){
                return false;
            }
            if (l.EquipSet != r.EquipSet){
                return false;
            }
            if(l.FragmentsSet != r.FragmentsSet)
            {
                return false;
            }
            return true;
        }
        public static bool operator !=(BackupInfo l, BackupInfo r)
        {
            return !(l == r);
        }
        /// <summary>
        /// Returns false for null or for any object that is not a BackupInfo, and otherwise defers
        /// to operator ==.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (obj == null){
                return false;
            }
            var other = obj as BackupInfo;
            if ((object)other == null){
                return false;
            } 
            return (this == (BackupInfo)obj);
        }
    };

    void updateBackupDeck(List<QmaCharacterInstanceData> _deck)
    {
        // Rebuilt in index order so backupDeck[i] always describes slot i; callers run this only
        // after createCharaPanel has compared against the old snapshot.
        backupDeck.Clear();
        for (int i = 0; i < _deck.Count; ++i)
        {
            backupDeck.Add(new BackupInfo(_deck[i]));
        }
    }

    /// <summary>
    /// Set when a face or info tap opens a sub scene and cleared in that sub scene's end callback;
    /// taps while it is set are ignored.
    /// </summary>
    private bool tapGuard = false;
    /// <summary>
    /// 編成パーティの構築
    /// </summary>
    /// <param name="_deck"></param>
    void createCharaPanel( List<QmaCharacterInstanceData> _deck, List<BackupInfo> _backupDeck = null )
    {
        // Called without a backup from Start, so every panel is built fully there. With a backup,
        // the fast path below runs only for slots that still hold the same character, and
        // _backupDeck[i] must exist for every deck index.
        var parent = nodeCharaPanel.transform.parent;
        for (int i = 0; i < _deck.Count; ++i)
        {
            var charaInstanceData = _deck[i];
            var panel = parent.Find("CharaPanel" + (i+1)).gameObject;
            var charaPanelScript = panel.GetComponent<PartyEditPanel>();

            // バックアップがある場合
            if (_backupDeck != null && charaInstanceData.CharaId == _backupDeck[i].CharaId)
            {
                // Example: the slot keeps the same character but gets a new weapon. The weapon
                // thumbnail and the avatar are rebuilt, the name is kept, and the fragments are
                // rebuilt only if their set also differs.
                var newEquip = charaInstanceData.EquipSet;
                var oldEquip = _backupDeck[i].EquipSet;
                var newFragments = charaInstanceData.GetFragmentsSet();
                var oldFragments = _backupDeck[i].FragmentsSet;

                if(newEquip != oldEquip )
                {
                    // 武器更新
                    if(newEquip.EquipWeaponId != oldEquip.EquipWeaponId)
                    {
                        // Only a different weapon id rebuilds the weapon thumbnail, while any
                        // equipment change rebuilds the avatar below, since the avatar is loaded
                        // from the whole EquipSet.
                        charaPanelScript.CreateWeapon(charaInstanceData);
                    }
                    charaPanelScript.createAvatar(charaInstanceData);
                    // Newly created thumbnails need the info type currently selected on the cycle
                    // button.
                    reflectCycle();
                }
                if(newFragments != oldFragments)
                {
                    charaPanelScript.CreateCharaFragmentsList(charaInstanceData);
                    reflectCycle();
                }
                // Shows the avatar again after dispOffModel hid it for the sub scene.
                charaPanelScript.ActiveModel(true);
                // Skips the full rebuild, which runs only for a new character or the first build.
                continue;
            }

            // Full build: name, fragments, weapon and avatar, then the current cycle selection is
            // applied to the new thumbnails.
            charaPanelScript.CharaName = charaInstanceData.MasterDetail.name;

            charaPanelScript.CreateCharaFragmentsList(charaInstanceData);
            charaPanelScript.CreateWeapon(charaInstanceData);

            charaPanelScript.createAvatar(charaInstanceData);
            reflectCycle();
            charaPanelScript.ActiveModel(true);
        }
    }
    /// <summary>
    /// ステータスウィンドウの生成
    /// </summary>
    /// <param name="_deck"></param>
    void createStatusWindow(List<QmaCharacterInstanceData> _deck)
    {
        // Sums five status values over the deck with unsigned totals; slots whose CharaId is
        // Invalid are skipped.
        uint hp = 0, atk = 0, def = 0, tec = 0, mnd = 0;
        for (int i = 0; i < _deck.Count; ++i)
        {
            var data = _deck[i];
            if (data.CharaId == QmaEnums.CharaId.Invalid)
            {
                continue;
            }
            hp += ResponseCacheUtil.GetCharacterStatus( data, ResponseCacheUtil.Status.Hp);
            atk += ResponseCacheUtil.GetCharacterStatus( data, ResponseCacheUtil.Status.Atk);
            def += ResponseCacheUtil.GetCharacterStatus( data, ResponseCacheUtil.Status.Def);
            tec += ResponseCacheUtil.GetCharacterStatus( data, ResponseCacheUtil.Status.Tec);
            mnd += ResponseCacheUtil.GetCharacterStatus( data, ResponseCacheUtil.Status.Mnd);
        }
    }


    /// <summary>
    /// キャラ情報ボタンを押した
    /// </summary>
    /// <param name="_slotId"></param>
    void OnTapInfoIcon(int _slotId)
    {
        // Ignores the tap while another sub scene opened from this screen is still open.
        if (tapGuard)
        {
            return;
        }
        tapGuard = true;
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        // Hides every panel's avatar while the detail scene is shown; createCharaPanel shows them
        // again when it returns.
        dispOffModel();

        var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;

        var param = new Hashtable();
        // Only the character id is passed, under the "chara" key.
        param["chara"] = charaInstanceDataList[_slotId].CharaId;
        AddSubScene("CharaDetail", param, onCharaDetailEndCallBack);
    }

    void onCharaDetailEndCallBack(UserData _userData)
    {
        // Releases the guard first so the panels can be tapped again once the rebuild is done.
        tapGuard = false;

        var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;
        createStatusWindow(charaInstanceDataList);
        // Must compare against the old backupDeck before updateBackupDeck overwrites it; in the
        // other order every slot would match the snapshot and no change would be rebuilt.
        createCharaPanel(charaInstanceDataList, backupDeck);
        updateBackupDeck(charaInstanceDataList);
    }

    /// <summary>
    /// キャライコンを押した
    /// </summary>
    /// <param name="_slotId"></param>
    void OnTapFaceIcon(int _slotId)
    {
        if (tapGuard)
        {
            return;
        }
        tapGuard = true;

        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");

        dispOffModel();

        var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;

        var param = new Hashtable();
        // The "slot" entry comes back through sceneArg in onCharaListEndCallBack, which uses it to
        // know which slot to change.
        param["chara"] = charaInstanceDataList[_slotId].CharaId;
        param["slot"] = _slotId;
        AddSubScene("CharaList", param, onCharaListEndCallBack);
    }

    void onCharaListEndCallBack(UserData _userData)
    {
        tapGuard = false;

        // sceneArg is the Hashtable passed in OnTapFaceIcon, so the slot is unboxed back to int.
        var ht = _userData.sceneArg as Hashtable;
        var slotId = (int)ht["slot"];
        // An Invalid return means no character was chosen, and the screen only shows the avatars
        // again.
        var select = (QmaEnums.CharaId)_userData.sceneReturn;

        // 更新
        if (select != QmaEnums.CharaId.Invalid)
        {
            var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;
            // No request is sent when the slot is out of range or already holds the chosen
            // character.
            if (charaInstanceDataList.Count > slotId)
            {
                if (charaInstanceDataList[slotId].CharaId != select)
                {
                    // SetDeck takes a 1-based slot, so panel slot 0 is sent as 1. setDeckCallBack
                    // handles the response.
                    int targetSlotId = slotId + 1;
                    // パーティの更新
                    GameRequest.Character.SetDeck(select, targetSlotId, setDeckCallBack, null, (_parameter) =>
                    {
                        Close();
                    });
                    // Returns without showing the avatars; setDeckCallBack shows them through
                    // createCharaPanel on success or through dispOnModel on error.
                    return;
                }
            }
        }

        // Reached when nothing changed, so the avatars hidden in OnTapFaceIcon are shown again.
        dispOnModel();
    }
    void setDeckCallBack(RequestParameter _parameter)
    {
        // On an error response, an OK dialog is shown and the avatars return, while the deck
        // panels and backupDeck are left as they were.
        var hasError = QmaRequest.IsErrorResponse(_parameter);
        if (hasError)
        {
            var dialog = QmaRequest.CreateErrorWithoutCanvas(_parameter);
            dialog.AddButtonSetOK();
            dispOnModel();
            return;
        }

        HeaderStatus.SyncUserParameter();

        // Same rebuild order as after the detail scene: compare with the old snapshot first, then
        // replace it.
        var charaInstanceDataList = ResponseCacheBase<CharacterCache>.Instance.Deck;
        createStatusWindow(charaInstanceDataList);
        createCharaPanel(charaInstanceDataList, backupDeck);
        updateBackupDeck(charaInstanceDataList);
    }

    void dispOffModel()
    {
        // Panels are found by name through a recursive child search, so CharaPanel1 up to
        // CharaPanel4 must all exist.
        for (int i = 0; i < PartyMax; ++i)
        {
            var chara = gameObject.FindChildRecursively("CharaPanel" + (i + 1)).GetComponent<PartyEditPanel>();
            chara.ActiveModel(false);
        }
    }
    void dispOnModel()
    {
        for (int i = 0; i < PartyMax; ++i)
        {
            var chara = gameObject.FindChildRecursively("CharaPanel" + (i + 1)).GetComponent<PartyEditPanel>();
            chara.ActiveModel(true);
        }
    }
}
