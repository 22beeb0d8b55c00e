/*
 * Loads and re-equips a game-side avatar on top of QmaAvatarUnit. Equipment ids (weapon, costume,
 * head, face and two accessories) are looked up in the master tables and placed into the accessory
 * slots that the base Load, LoadAsync and Change methods take. GetWeaponId turns a weapon id into
 * left and right hand part ids and a weapon category. ReAttachWeapon later uses that category to
 * pick the bones the hand parts hang from. After a load, a callback on the skeleton's
 * AnimationEvent lets "switch_acc_hand" events move the weapon. Voices are loaded per character,
 * and OnDestroy unloads them with the same load type.
 */
using System;
using UnityEngine;
using QmaTable;
using static Master;

#pragma warning disable 618

/// <summary>
/// ゲーム中で動く、アバターのUnit
/// </summary>
public class QmaAvatarGameUnit : QmaAvatarUnit
{
    /// <summary>
    /// Equipped weapon master id. ChangeWeapon compares against it to skip reloading the same
    /// weapon, and stores the new id after a change.
    /// </summary>
    [Header("QmaAvatarGameUnit")]
    [SerializeField] protected uint                   m_IdWeapon;
    /// <summary>
    /// Weapon category from GetWeaponId. ReAttachWeapon looks it up in the weapon category table to
    /// find the left and right bones for the hand parts.
    /// </summary>
    [SerializeField] protected QmaEnums.WeaponType      m_WeaponType;
    /// <summary>
    /// Set by both load paths and by ChangeCostume. ChangeCostume returns early when the new id
    /// matches, unless forced.
    /// </summary>
    [SerializeField] protected uint                   m_CostumeId;            // コスチュームのID


    /// <summary>
    /// Read and written only by ChangeHead1, as its same-id guard.
    /// </summary>
    [SerializeField] protected uint                   m_HeadId;               // 頭に付けてるIDの保持
    [SerializeField] protected uint                   m_AccId1;                // アクセサリ1が付けているAcidの保持
    [SerializeField] protected uint                   m_AccId2;                // アクセサリ2が付けているAcidの保持

    /// <summary>
    /// Holds the last bAttachHand value applied, or the value given at load. ReAttachWeapon
    /// compares the requested value against it to decide whether to move the hand parts, and which
    /// way.
    /// </summary>
    private bool                            m_bWeaponHaveHand;      // ビルド時点で武器は持っているか
    
    /// <summary>
    /// Kept so that OnDestroy unloads voices with the same load type they were loaded with.
    /// </summary>
    protected CharaVoiceController.LoadType m_voiceLoadType;    //ボイスのロードタイプ

    //-------------------------------------------------------------------------
    // プロパティ
    //-------------------------------------------------------------------------
    public uint idWeapon{       get{return m_IdWeapon;}}
    public QmaEnums.WeaponType typeWeapon{ get {return m_WeaponType;}}
    public uint idCostume{      get{return m_CostumeId;} }
    public uint idHead{         get{return m_HeadId;} }
    public uint idAcc1{         get{return m_AccId1;}}
    public uint idAcc2{         get{return m_AccId2;} }

    //-------------------------------------------------------------------------
    /// <summary>
    /// Inspector上の設定でLoadしてみる
    /// </summary>
    public override void LoadInspectorSetting()
    {
        // Reloads from the serialized ids with bWeaponHaveHand false. Battle and Menu are
        // OR-combined, so both voice sets are requested.
        LoadWithGameSetting(m_IdChara, m_IdWeapon, m_CostumeId, m_AcidAccHead1, m_AcidAccHead2,
                            m_AcidAccHead1, m_AcidAccHead2, m_IdAccSpellbook, false, CharaVoiceController.LoadType.Battle | CharaVoiceController.LoadType.Menu);
    }

    /// <summary>
    /// ゲーム中に使うアバターをLoad
    /// </summary>
    public void LoadWithGameSetting(QmaEnums.CharaId _idChara, EquipSet equip, bool _bWeaponHaveHand=false, CharaVoiceController.LoadType _voiceLoadType = CharaVoiceController.LoadType.Menu)
    {
        // Unpacks an EquipSet: its body id becomes the costume id, and no spellbook genre is used.
        LoadWithGameSetting(_idChara, equip.EquipWeaponId, 
            equip.BodyAcId, 
            equip.HeadAcId, equip.FaceAcId, 
            equip.AvtAcc1AcId, 
            equip.AvtAcc2AcId, 
            QmaEnums.QuizGenre.Nongenre, _bWeaponHaveHand, _voiceLoadType);

    }
    /// <summary>
    /// ゲーム中に使うアバターをLoad
    /// </summary>
    public void LoadWithGameSetting(QmaEnums.CharaId _idChara,
                                        uint _idWeapon,
                                        uint _idCostume, 
                                        uint _idHead,
                                        uint _idFace, 
                                        uint _idAcc1,
                                        uint _idAcc2,
                                        QmaEnums.QuizGenre _idSpellbook,
                                        bool _bWeaponHaveHand = false,
                                        CharaVoiceController.LoadType _voiceLoadType = CharaVoiceController.LoadType.Menu) 
    {
        // Hand part ids and category come from the weapon tables. All three stay 0 when the weapon
        // row's weapon_id is 0.
        uint idAccL;
        uint idAccR;
        QmaEnums.WeaponType type;
        GetWeaponId(out idAccL, out idAccR, out type, _idWeapon);

        // Stored before Load, so ReAttachWeapon and OnDestroy work with this load's weapon
        // category, hand flag and voice type.
        m_WeaponType = type;
        m_bWeaponHaveHand = _bWeaponHaveHand;
        m_voiceLoadType = _voiceLoadType;
        // QmaTable.AvatarPartsTable.GetEquipPartsFlagHeadで取得したアバターの装備箇所でアバターを呼び出す
        // AccHead0 ~ 3
        uint idAccHead0 = 0;
        uint idAccHead1 = 0;
        uint idAccHead2 = 0;
        uint idAccHead3 = 0;

        // AccAcc ~ Withe
        uint idAccAcc = 0;
        uint idAccWest = 0;
        uint idAccBack = 0;
        uint idAccHip = 0;
        
        // A head item goes into exactly one of four head slots. Flags are tested in the order
        // Head, FaceUpper, Ear, FaceLower, and the first flag present wins, so an item flagged
        // both Head and Ear lands only in slot 0. If no flag matches, the item is dropped and
        // every head slot stays 0.
        QmaAvatar.EquipPartsFlag eQuip_Flag = 0;
        eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(_idHead);
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            idAccHead0 = _idHead;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            idAccHead1 = _idHead;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            idAccHead2 = _idHead;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            idAccHead3 = _idHead;
        }

        // The face item is placed after the head item, so when both map to the same slot the face
        // id overwrites the head id. For example, if head and face are both flagged FaceUpper,
        // idAccHead1 ends up holding the face id.
        eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(_idFace);
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            idAccHead0 = _idFace;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            idAccHead1 = _idFace;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            idAccHead2 = _idFace;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            idAccHead3 = _idFace;
        }

        // Accessory flags are checked independently, so one item can fill several of the body,
        // waist, back and hip slots at once. Accessory 2 is tested last and replaces accessory 1
        // in any slot both claim.
        QmaAvatar.EquipPartsFlag eqAcc1 = QmaTable.AvatarPartsTable.GetEquipPartsFlagAcc(_idAcc1);
        QmaAvatar.EquipPartsFlag eqAcc2 = QmaTable.AvatarPartsTable.GetEquipPartsFlagAcc(_idAcc2);
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccBody) == QmaAvatar.EquipPartsFlag.AccBody)
        {
            idAccAcc = _idAcc1;
        }
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccWest) == QmaAvatar.EquipPartsFlag.AccWest)
        {
            idAccWest = _idAcc1;
        }
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccBack) == QmaAvatar.EquipPartsFlag.AccBack)
        {
            idAccBack = _idAcc1;
        }
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccHip) == QmaAvatar.EquipPartsFlag.AccHip)
        {
            idAccHip = _idAcc1;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccBody) == QmaAvatar.EquipPartsFlag.AccBody)
        {
            idAccAcc = _idAcc2;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccWest) == QmaAvatar.EquipPartsFlag.AccWest)
        {
            idAccWest = _idAcc2;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccBack) == QmaAvatar.EquipPartsFlag.AccBack)
        {
            idAccBack = _idAcc2;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccHip) == QmaAvatar.EquipPartsFlag.AccHip)
        {
            idAccHip = _idAcc2;
        }

        // Synchronous load. The skeleton's AnimationEvent is fetched right after this returns,
        // whereas the async path waits for LoadAsync's end callback.
        Load( _idChara, _idCostume, idAccR, idAccL,
             idAccHead0, idAccHead1, 
            idAccHead2, idAccHead3,
            idAccAcc, idAccWest, idAccBack, idAccHip, 0, _idSpellbook);

        // 必要なものを覚えておく
        m_CostumeId = _idCostume;


        //Avtの衣装変更のアニメーションを見て、武器を付け直すイベントのコールバック
        AnimationEvent ae = m_ObjSkeleton.GetComponent<AnimationEvent>();
        // Each call of a load method adds CbAnimationEvent to the skeleton's AnimationEvent, so
        // animation-driven weapon switching works after loading.
        ae.AddEventCallback(CbAnimationEvent);

        // ボイスをロード
        CharaVoiceController.GetInstance().Load(_idChara, m_voiceLoadType);
    }

    /// <summary>
    /// ゲーム中に使うアバターをLoad
    /// </summary>
    public AsyncParameter LoadWithGameSettingAsync(QmaEnums.CharaId _idChara, EquipSet equip, bool _bWeaponHaveHand = false, CharaVoiceController.LoadType _voiceLoadType = CharaVoiceController.LoadType.Menu)
    {
        // Same EquipSet unpacking as the synchronous overload; returns the AsyncParameter produced
        // by LoadAsync.
        return LoadWithGameSettingAsync(_idChara,
            equip.EquipWeaponId,
            equip.BodyAcId,
            equip.HeadAcId, equip.FaceAcId,
            equip.AvtAcc1AcId,
            equip.AvtAcc2AcId,
            QmaEnums.QuizGenre.Nongenre,
            _bWeaponHaveHand, _voiceLoadType);

    }
    /// <summary>
    /// ゲーム中に使うアバターをLoad
    /// </summary>
    public AsyncParameter LoadWithGameSettingAsync( QmaEnums.CharaId _idChara,
                                                    uint            _idWeapon,
                                                    uint            _idCostume,
                                                    uint            _idHead,
                                                    uint            _idface,
                                                    uint            _idAcc1,
                                                    uint            _idAcc2,
                                                    QmaEnums.QuizGenre _idAccSpellbook, 
                                                    bool            _bWeaponHaveHand = false,
                                                    CharaVoiceController.LoadType _voiceLoadType = CharaVoiceController.LoadType.Menu)
    {
        AsyncParameter asyncParameter = null;

        uint                idAccL;
        uint                idAccR;
        QmaEnums.WeaponType type;
        GetWeaponId(out idAccL, out idAccR, out type, _idWeapon);

        // Unlike the synchronous path, the costume id is recorded before the load starts rather
        // than after it.
        m_CostumeId = _idCostume;
        m_WeaponType = type;
        m_bWeaponHaveHand = _bWeaponHaveHand;
        m_voiceLoadType = _voiceLoadType;

        //                                               QmaTable.AvatarPartsTable.GetEquipPartsFlagHeadで取得したアバターの装備箇所でアバターを呼び出す
        // AccHead0 ~ 3
        uint idAccHead0 = 0;
        uint idAccHead1 = 0;
        uint idAccHead2 = 0;
        uint idAccHead3 = 0;

        // AccAcc ~ Withe
        uint idAccAcc = 0;
        uint idAccWest = 0;
        uint idAccBack = 0;
        uint idAccHip = 0;

        // 頭の装備され得る場所を取得
        // 取得したアバターの装備箇所でアバターを呼び出す
        QmaAvatar.EquipPartsFlag eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(_idHead);
        // Same slot choice as the synchronous path: the first matching flag, in the order Head,
        // FaceUpper, Ear, FaceLower.
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            idAccHead0 = _idHead;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            idAccHead1 = _idHead;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            idAccHead2 = _idHead;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            idAccHead3 = _idHead;
        }

        // 顔の装備する場所
        // サーバー側の配列が分表されているようだが、先程の処理で取った頭の装備より、
        // こちらの方を優先するように処理を組んである
        eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(_idface);
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            idAccHead0 = _idface;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            idAccHead1 = _idface;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            idAccHead2 = _idface;
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            idAccHead3 = _idface;
        }

        // Same accessory rules as the synchronous path: independent slot checks, with accessory 2
        // overriding accessory 1 per slot.
        QmaAvatar.EquipPartsFlag eqAcc1 = QmaTable.AvatarPartsTable.GetEquipPartsFlagAcc(_idAcc1);
        QmaAvatar.EquipPartsFlag eqAcc2 = QmaTable.AvatarPartsTable.GetEquipPartsFlagAcc(_idAcc2);
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccBody) == QmaAvatar.EquipPartsFlag.AccBody)
        {
            idAccAcc = _idAcc1;
        }
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccWest) == QmaAvatar.EquipPartsFlag.AccWest)
        {
            idAccWest = _idAcc1;
        }
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccBack) == QmaAvatar.EquipPartsFlag.AccBack)
        {
            idAccBack = _idAcc1;
        }
        if ((eqAcc1 & QmaAvatar.EquipPartsFlag.AccHip) == QmaAvatar.EquipPartsFlag.AccHip)
        {
            idAccHip = _idAcc1;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccBody) == QmaAvatar.EquipPartsFlag.AccBody)
        {
            idAccAcc = _idAcc2;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccWest) == QmaAvatar.EquipPartsFlag.AccWest)
        {
            idAccWest = _idAcc2;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccBack) == QmaAvatar.EquipPartsFlag.AccBack)
        {
            idAccBack = _idAcc2;
        }
        if ((eqAcc2 & QmaAvatar.EquipPartsFlag.AccHip) == QmaAvatar.EquipPartsFlag.AccHip)
        {
            idAccHip = _idAcc2;
        }

        // Runs once LoadAsync reports completion, so the skeleton's AnimationEvent is looked up
        // after the async load rather than when this method is called.
        LoadAsyncEndCallback cb = delegate
        {
            //Avtの衣装変更のアニメーションを見て、武器を付け直すイベントのコールバック
            AnimationEvent ae = m_ObjSkeleton.GetComponent<AnimationEvent>();
            ae.AddEventCallback(CbAnimationEvent);
        };

        // Returns without waiting. The voice load below starts straight away, not after the avatar
        // load completes.
        asyncParameter = LoadAsync(_idChara, _idCostume, idAccR, idAccL,
                               idAccHead0, idAccHead1,
                               idAccHead2, idAccHead3,
                               idAccAcc, idAccWest, idAccBack, idAccHip,
                               0, _idAccSpellbook, cb); 

        // ボイスをロード
        CharaVoiceController.GetInstance().Load(_idChara, m_voiceLoadType);
        return asyncParameter;
    }
    
    // 指定された番号の衣装に交換してくれるよ
    public void ChangeCom( )
    {
        // Routes a fixed accessory id to a single head slot, using the same flag order as loading.
        // Nothing changes if no head flag matches.
        uint idAcc = 10077; 

        QmaAvatar.EquipPartsFlag eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(idAcc);
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            ChangeAccHead0Async(idAcc);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            ChangeAccHead1Async(idAcc);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            ChangeAccHead2Async(idAcc);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            ChangeAccHead3Async(idAcc);
        }
    }

    //aceキー使って呼ぶための公開関数
    public void ChangeHeadAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null)
    {
        // The item id is converted to its avatar part id through the avatar item table. That part
        // id is then used both for the slot lookup and for the change call.
        uint aceId = Master.AvatarItemAccessor.Find(id).ac_avatar_id;
        // 頭の装備される場所を取得
        // 取得したアバターの装備箇所でアバターを呼び出す
        QmaAvatar.EquipPartsFlag eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(aceId);
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            ChangeAccHead0Async(aceId, bForce, callback);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            ChangeAccHead1Async(aceId, bForce, callback);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            ChangeAccHead2Async(aceId, bForce, callback);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            ChangeAccHead3Async(aceId, bForce, callback);
        }
    }

    /// <summary>
    /// Works the same way as ChangeHeadAsync: the target slot depends only on the part's flags, not
    /// on whether the item came from the face or the head.
    /// </summary>
    public void ChangeFaceAsync(uint id, bool bForce = false, LoadAsyncEndCallback callback = null)
    {
        uint aceId = Master.AvatarItemAccessor.Find(id).ac_avatar_id;
        // 顔の装備される場所を取得
        // 取得したアバターの装備箇所でアバターを呼び出す
        QmaAvatar.EquipPartsFlag eQuip_Flag = AvatarPartsTable.GetEquipPartsFlagHead(aceId);
        if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Head) == QmaAvatar.EquipPartsFlag.Head)
        {
            ChangeAccHead0Async(aceId, bForce, callback);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceUpper) == QmaAvatar.EquipPartsFlag.FaceUpper)
        {
            ChangeAccHead1Async(aceId, bForce, callback);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.Ear) == QmaAvatar.EquipPartsFlag.Ear)
        {
            ChangeAccHead2Async(aceId, bForce, callback);
        }
        else if ((eQuip_Flag & QmaAvatar.EquipPartsFlag.FaceLower) == QmaAvatar.EquipPartsFlag.FaceLower)
        {
            ChangeAccHead3Async(aceId, bForce, callback);
        }
    }
    
    /// <summary>
    /// Each matching slot, including the whole-body slot, gets its own change call, and the same
    /// bForce and callback are handed to every one of them.
    /// </summary>
    public void ChangeAcc1Async(uint id, bool bForce = false, LoadAsyncEndCallback callback = null)
    {
        uint aceId = Master.AvatarItemAccessor.Find(id).ac_avatar_id;
        // 取得したアバターの装備箇所でアバターを呼び出す
        QmaAvatar.EquipPartsFlag eqAcc = AvatarPartsTable.GetEquipPartsFlagAcc(aceId);
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccBody) == QmaAvatar.EquipPartsFlag.AccBody)
        {
            ChangeAccBodyAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccWest) == QmaAvatar.EquipPartsFlag.AccWest)
        {
            ChangeAccWestAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccBack) == QmaAvatar.EquipPartsFlag.AccBack)
        {
            ChangeAccBackAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccHip) == QmaAvatar.EquipPartsFlag.AccHip)
        {
            ChangeAccHipAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccWhole) == QmaAvatar.EquipPartsFlag.AccWhole)
        {
            ChangeAccWholeAsync(aceId, bForce, callback);
        }
    }
    /// <summary>
    /// Same routing as ChangeAcc1Async. Nothing in this class records which accessory number an
    /// item was equipped through.
    /// </summary>
    public void ChangeAcc2Async(uint id, bool bForce = false, LoadAsyncEndCallback callback = null)
    {
        uint aceId = Master.AvatarItemAccessor.Find(id).ac_avatar_id;
        // 取得したアバターの装備箇所でアバターを呼び出す
        QmaAvatar.EquipPartsFlag eqAcc = AvatarPartsTable.GetEquipPartsFlagAcc(aceId);
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccBody) == QmaAvatar.EquipPartsFlag.AccBody)
        {
            ChangeAccBodyAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccWest) == QmaAvatar.EquipPartsFlag.AccWest)
        {
            ChangeAccWestAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccBack) == QmaAvatar.EquipPartsFlag.AccBack)
        {
            ChangeAccBackAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccHip) == QmaAvatar.EquipPartsFlag.AccHip)
        {
            ChangeAccHipAsync(aceId, bForce, callback);
        }
        if ((eqAcc & QmaAvatar.EquipPartsFlag.AccWhole) == QmaAvatar.EquipPartsFlag.AccWhole)
        {
            ChangeAccWholeAsync(aceId, bForce, callback);
        }
    }

    /// <summary>
    /// 武器を交換する
    /// </summary>
    public void ChangeWeapon(uint _idWeapon, LoadType loadType, bool bForce = false)
    {
        // Skipped when the id is unchanged, unless forced. bForce is also passed on to both hand
        // changes.
        if( !bForce && m_IdWeapon == _idWeapon)
        {
            return;
        }

        uint                idAccL;
        uint                idAccR;
        QmaEnums.WeaponType type;
        // If the weapon row's weapon_id is 0, both hand ids and the category come back as 0.
        GetWeaponId(out idAccL, out idAccR, out type, _idWeapon);
        m_IdWeapon = _idWeapon;
        m_WeaponType = type;

        // Sync replaces both hands immediately. Otherwise the two async changes start back to
        // back, left hand first.
        if ( loadType == LoadType.Sync)
        {
            ChangeAccHandL(idAccL, bForce);
            ChangeAccHandR(idAccR, bForce);
        }else
        {
            ChangeAccHandLAsync(idAccL , bForce);
            ChangeAccHandRAsync(idAccR , bForce);
        }
    }

    /// <summary>
    /// コスチュームを交換
    /// </summary>
    public void ChangeCostume(uint _idCostume, LoadType loadType, bool bForce = false)
    {
        // Same-id guard as ChangeWeapon, on the stored costume item id.
        if( !bForce && m_CostumeId == _idCostume)
        {
            return;
        }
        // 今の時点ではアバターIDに変えると正常に装備を変更できるため
        // 先にアバターIDに変換
        m_CostumeId = _idCostume;
        // m_CostumeId keeps the item id, while the body change uses the avatar part id taken from
        // the item table.
        uint bodyIdAcc = Master.AvatarItemAccessor.Find(m_CostumeId).ac_avatar_id;

        if ( loadType == LoadType.Sync)
        {
            ChangeBody(bodyIdAcc, bForce);
        }else
        {
            ChangeBodyAsync(bodyIdAcc, bForce);
        }
    }

    /// <summary>
    /// AccHead1を交換
    /// </summary>
    public void ChangeHead1(uint _idHead, LoadType loadType, bool bForce = false)
    {
        if( !bForce && m_HeadId == _idHead)
        {
            return;
        }
        m_HeadId = _idHead;
        // This always targets head slot 0 with the part id, without the flag-based slot choice
        // used by ChangeHeadAsync.
        uint headIdAcc = Master.AvatarItemAccessor.Find(m_HeadId).ac_avatar_id;

        if ( loadType == LoadType.Sync)
        {
            ChangeAccHead0(headIdAcc, bForce);
        }else
        {
            ChangeAccHead0Async(headIdAcc, bForce);
        }
    }

    /// <summary>
    /// 手の武器をつけ直す
    /// </summary>
    /// <param name="bAttachHand">true:付き直す
    ///                       false:付けない</param>
    public void ReAttachWeapon(bool bAttachHand, bool bForce = false)
    {
        // キャラが出現時に武器を持つか、持たないか、デフォルトだった時(bForce)、
        // 武器を付け直し、ターンが終わったらデフォルト状態に戻るまでで処理を切っている
        if ((m_bWeaponHaveHand && !bAttachHand) || (bForce && !m_bWeaponHaveHand))
        {
            // 生成時はなし、武器を付け直すだったら、武器を持っている状態にする
            m_bWeaponHaveHand = bAttachHand;
            // Without bForce, a call acts only when bAttachHand differs from the flag. A false
            // request moves the parts onto the bones named by the weapon category; a true request
            // moves them to the default hand transforms. The flag then takes the new value. With
            // bForce, the current flag decides instead: false leads here, true leads to the
            // default branch.
            QmaTableTypes.WeaponCategoryDetail category_detail = Master.WeaponCategoryAccessor.Find(m_WeaponType);
            // Each hand is moved only if its part object exists, so a weapon with a part for one
            // hand only is still handled.
            if (m_ObjAccHandL != null)
            {
                // worldPositionStays is false, so the part keeps its local offset and snaps onto
                // the bone instead of keeping its world position.
                m_ObjAccHandL.transform.SetParent(m_BoneMap[category_detail.left], false);
            }
            if (m_ObjAccHandR != null)
            {
                m_ObjAccHandR.transform.SetParent(m_BoneMap[category_detail.right], false);
            }
        }
        // 生成時が武器を持っているで、武器を外すだったらデフォルトの方に戻す
        else if ((!m_bWeaponHaveHand && bAttachHand) || (bForce && m_bWeaponHaveHand))
        {
            // Reached on a false-to-true change, or on a forced call while the flag is true.
            m_bWeaponHaveHand = bAttachHand;
            if (m_ObjAccHandL != null)
            {
                m_ObjAccHandL.transform.SetParent(m_TransDefaultHandL, false);
            }
            if (m_ObjAccHandR != null)
            {
                m_ObjAccHandR.transform.SetParent(m_TransDefaultHandR, false);
            }
        }
    }

    /// <summary>
    /// 手を握る
    /// </summary>
    public override bool CalcHandFist(QmaAvatarUnit.HANDTYPE hand)
    {
        // A forced reattach with the current flag re-applies the placement that flag stands for,
        // without changing the flag.
        ReAttachWeapon(m_bWeaponHaveHand, true);
        return false;
    }

    /// <summary>
    /// AnimationEventからの通知コールバック
    /// </summary>
    protected virtual void CbAnimationEvent(AnimationEvent ae, string[] param)
    {
        // Only "switch_acc_hand" with a second argument is handled. A value of "0" calls
        // ReAttachWeapon(true) and any other integer calls ReAttachWeapon(false); for example,
        // {"switch_acc_hand","1"} detaches. int.Parse throws if the second argument is not
        // numeric.
        if (param[0].CompareTo("switch_acc_hand") == 0 && param.Length >= 2)
        {
            // アニメーションに合わせて、武器を外したり付けたりする
            int state = int.Parse(param[1]);
            if (state == 0)
            {
                ReAttachWeapon(true);
            }
            else
            {
                ReAttachWeapon(false);
            }
        }
        else
        {
            // NOP
        }
    }

    private void GetWeaponId(out uint idAccHandL, out uint idAccHandR, out QmaEnums.WeaponType idWeaponType, uint _idWeapon)
    {
        // The outputs start at 0, so every path assigns them as out parameters require.
        idAccHandL = 0;
        idAccHandR = 0;
        idWeaponType = 0;

        // 元となる武器情報を取得
        QmaTableTypes.WeaponDetail weapon = Master.WeaponAccessor.Find(_idWeapon);
        // 進化後基礎ステータス情報を取得
        QmaTableTypes.WeaponStatusDetail weaponStatus = Master.WeaponStatusAccessor.Find(weapon.weapon_base_id);

        // A row whose weapon_id is 0 leaves all outputs at 0. Otherwise the hand part ids come
        // from the base weapon's status row, and the category comes from the weapon row itself.
        if (weapon.weapon_id != 0)
        {
            // 武器IDから手に持つ武器のAcId(左/右)、種類を割り出します
            idAccHandL = weaponStatus.avatar_lhand;
            idAccHandR = weaponStatus.avatar_rhand;
            idWeaponType = weapon.category;
        }
    }

    public uint GetDefaultWeapon()
    {
        return 0;
    }

    public uint GetDefaultShield()
    {
        return 0;
    }


    /// <summary>
    /// The unload uses m_IdChara and m_voiceLoadType as they stand when the object is destroyed,
    /// which matches the most recent load.
    /// </summary>
    private void OnDestroy()
    {
        // ボイスをアンロード
        CharaVoiceController.GetInstance().UnLoad(m_IdChara, m_voiceLoadType);
    }
}
