/*
 * Holds the shared int-backed enums used as codes and constants: server error and account result
 * codes; gacha, avatar, weapon, dungeon, skill, item, mail and tutorial kinds; and enums whose
 * members are numeric settings such as prices, experience values and item ids. No code runs here.
 * What matters is each member's number, since that is what a cast to or from int yields. Several
 * enums have no 0 member, skip numbers, or give one value two names, and those cases change what
 * default values, Enum.IsDefined and ToString produce.
 */
using System;
using System.Collections.Generic;

namespace QmaEnums
{
    public enum Common
    {
        // ポリシー関係
        PolicyKindContents = 1,
        /// <summary>
        /// Only PolicyKindContents is explicit. PolicyKindBilling and PolicyKindPrivacy follow
        /// implicitly as 2 and 3, so inserting a member above them renumbers them.
        /// </summary>
        PolicyKindBilling,
        PolicyKindPrivacy,
    }

    /// <summary>
    /// エラーコード
    /// ハードコードしない
    /// </summary>
    public enum Error
    {
        // 通信エラー
        Tes101 = 1,                               // 通信エラーなど。

        // 一般処理エラー
        MasterDataDoseNotExist = 101,       // マスタデータ存在無し
        /// <summary>
        /// Codes are grouped in blocks: 1 for communication, 101-102 general, 301-311 billing and
        /// 401-415 gacha.
        /// </summary>
        MiimAccessError = 102,              // アクセスエラー

        // 課金関係エラー
        BillingNotFoundPurchaseId = 301,    // 未存在PurchaseId
        BillingLimit = 302,                 // 購入制限オーバー
        BillingPriceDifferent = 303,        // 実際の販売価格と一致しない
        BillingRequireAge = 304,            // 年齢指定しかされてない
        BillingUserCannotBuy = 305,         // ユーザが購入不可
        BillingServerError = 306,           // その他サーバエラー
        BillingReceiptVerifyError = 307,     // 領収書の検証失敗
        BillingNonceError = 308,            // 課金検証方法にUDIDとnonceを指定していて課金検証時にnonceの数値が一致しない。
        BillingDuplicateNonceError = 309,   // 使用済み領収書の再送。
        BillingRequireReceiptRefresh = 310, // レシート情報を更新して再送が必要。
        BillingEmptyInAppError = 311,//inAppReceiptの値が空

        /*--ガチャ関係--*/
        //交換上限
        GachaLimitError = 401,
        //開催対象外
        GachaOutOfDateError = 402,
        GachaNotFoundParamError = 403,
        GachaDrawCardNumError       = 404,    // カード引く枚数指定正しくないよ。
        GachaStoneError             = 405,    // 交換に必要なストーンが足りんよー。
        GachaNotFoundSubstanceError = 406,    // ガチャ結果テーブルが無いです。
        GachaNotFoundUserDataError  = 407,    // ユーザーデータが無いです。
        GachaStepError              = 408,    // ステップアップガチャの回数不足
        GachaGiftError              = 409,    // 交換上限
        GachaMixerNoFragmentsError          = 410,    // かけらがないよ。
        GachaMixerNotMeetRequirementsError  = 411,    // 選択したかけらが条件を満たさないよ。
        GachaMixerDifferentCountError       = 412,    // 指定したかけらの個数が違うよ。
		/// <summary>
		/// An int cast to Error that is not listed, such as 2 or 312, still compiles and keeps its
		/// number, but Enum.IsDefined returns false for it.
		/// </summary>
		GachaPaidStoneError				= 413,	// 所有ジェムが足りず引けません。
        GachaKisekiError                    = 414,    //奇跡メダルが足りないよ
        GachaTicketError                    = 415,    //ガチャチケットがないよ
    }

    public enum UserAccount
    {
        /// <summary>
        /// ErrorNone is 0, the default of an unset field. The other results are implicitly 1
        /// through 7 in listed order, so reordering these lines changes their values.
        /// </summary>
        ErrorNone = 0,
        ErrorUserAccountUpdateFailed,   // ユーザアカウント更新失敗
        ErrorUserAccountNotExist,       // ユーザアカウント存在しない
        ErrorPasswordNotChanged,        // パスワード変更できない
        ErrorAccountUnauthorized,       // 認証失敗
        ErrorAccountIsBan,              // アカウントBAN
        ErrorAccountTransitNumOver,     // 引き継ぎ回数制限超え
        ErrorAccountTransitFailed,      // 引き継ぎ失敗
    }

    /// <summary>
    /// ガチャの表示形態
    /// </summary>
    public enum GachaLayoutType
    {
        /// <summary>
        /// All is 0, so a default-initialized field reads as All. The concrete layouts run 1-7,
        /// with Mixer and Test set apart at 10 and 100.
        /// </summary>
        All         = 0  ,  // 全部のガチャ

        Opening     = 1,    // 期間限定ガチャ
        Timesale    = 2,    // オトクガチャ
        Event       = 3,    // イベントガチャ
        Stone       = 4,    // ジェムガチャ
        Kiseki      = 5,    // 奇跡ガチャ
        Ticket      = 6,    // ガチャチケット
        Tutorial    = 7,    // チュートリアルガチャ

        Mixer = 10,      // かけらミキサー

        Test        = 100,  // デバッグ用テストガチャ(成功しない)
    };

    /// <summary>
    /// 生徒の衣装設定の部位
    /// </summary>
    public enum AvatarPos
    {
        /// <summary>
        /// The parts are numbered 1 to 6 with no 0 member, so default(AvatarPos) is an unnamed
        /// value.
        /// </summary>
        Head     = 1,   // 頭
        Face     = 2,   // 顔
        AllHead  = 3,   // 全頭
        Body     = 4,   // 体
        Accessory1  = 5,   // アクセサリ1
        Accessory2 = 6,    // アクセサリ2
    };

    /// <summary>
    /// 生徒の衣装設定の料金
    /// </summary>
    public enum AvatarPartsPrice
    {
        /// <summary>
        /// Every member is 300, and the names mirror AvatarPos. A price can be found by name:
        /// Enum.Parse with AvatarPos.Body.ToString() gives 300. Turning 300 back into a name is
        /// ambiguous, because ToString may return any of the six.
        /// </summary>
        Head        = 300,   // 頭
        Face        = 300,   // 顔
        AllHead     = 300,   // 全頭
        Body        = 300,   // 体
        Accessory1  = 300,   // アクセサリ1
        Accessory2  = 300,   // アクセサリ2
    };

    public enum AvatarPartsColorPrice
    {
       /// <summary>
       /// Only Head and Body are listed, both at 200. A name-based lookup with any other AvatarPos
       /// name, such as Face, finds no member.
       /// </summary>
       Head = 200,    // 頭
       Body = 200,    // 体
    }

    /// <summary>
    /// 生徒の性別
    /// </summary>
    public enum SexType
    {
        Male = 0,       // 男性
        Female = 1,     // 女性
        /// <summary>
        /// All is a third plain value beside Male 0 and Female 1, not a combination of flags.
        /// </summary>
        All = 2,        // どちらでも
    }

    public enum WeaponType
    {
        /// <summary>
        /// Weapons are numbered 1 to 13 with no 0 member.
        /// </summary>
        ShortSword = 1,  // 短刀
        LongSword = 2,   // 長刀
        LargeSword = 3,  // 大剣
        ShortAx = 4,     // 片手斧
        LongAx = 5,      // 両手斧
        ShortSpear = 6,  // 短槍
        LongSpear = 7,   // 長槍
        ShortClub = 8,   // 短棍
        LongClub = 9,    // 長棍
        Bow = 10,         // 弓
        ShortRod = 11,    // 短杖
        LongRod = 12,     // 杖
        Pick = 13,        // つるはし

    };

    // 装備タイプ
    public enum EquipType
    {
        /// <summary>
        /// EquipType numbers coarser groups separately from WeaponType. For example, Bow is 10
        /// there but 6 here, and Pick is 13 there but 8 here, so casting one enum to the other
        /// gives a different member.
        /// </summary>
        ShortSword = 1, // ショートソード
        Sword = 2,      // ソード
        Ax = 3,         // アックス
        Spear = 4,      // スピア
        Club = 5,       // クラブ
        Bow = 6,         // 弓
        Rod = 7,        // ロッド
        Pick = 8,        // つるはし
    };

    /// <summary>
    /// ガチャレアリティ
    /// </summary>
    public enum Rarity
    {
        /// <summary>
        /// Rarity runs 0 to 4. FragmentsEmblemBonus below reuses these names with other values, so
        /// a Rarity cast to int is not its bonus.
        /// </summary>
        Normal = 0,         // ノーマル
        Rare = 1,           // レア
        SuperRare = 2,      // スーパーレア
        SuperSuperRare = 3, // スーパースーパーレア
        UltimateRare = 4,   // アルティメットレア
    };

    /// <summary>
    /// ダンジョンランク
    /// </summary>
    public enum DungeonDifficulty
    {
        /// <summary>
        /// Starts at 1, so a default-initialized DungeonDifficulty is unnamed.
        /// </summary>
        Normal = 1,  // ノーマル
        Hard = 2,    // ハード
        Extreme = 3, // エクストリーム
    };

    /// <summary>
    /// ダンジョンのタイプ
    /// </summary>
    public enum DungeonPlayType
    {
        Story = 1,      // ストーリーモード
        Weekly = 2,     // 曜日ダンジョン
        Multi = 3,      // マルチ
    };

    /// <summary>
    /// ダンジョンの部屋タイプ
    /// </summary>
    public enum DungeonRoomType
    {
        /// <summary>
        /// Values step by 10, so numeric order follows Normal &lt; Monster &lt; Boss &lt; LastBoss.
        /// </summary>
        Normal = 10,    // 宝箱
        Monster = 20,   // 敵
        Boss = 30,      // ボス
        LastBoss = 40,  // ラスボス
    };

    /// <summary>
    ///  エンブレムの色
    /// </summary>
    public enum Emblem
    {
        /// <summary>
        /// None is 0, the default of an unset emblem field such as
        /// DungeonMonsterEmblemDetail.emblem.
        /// </summary>
        None    = 0,
        Red     = 1,
        Blue    = 2,
        Green   = 3,
    }


    /// <summary>
    /// ダンジョンイベントの種類
    /// </summary>
    public enum DungeonEventType
    {
        /// <summary>
        /// Event kinds are numbered 1 to 8 with no 0 member.
        /// </summary>
        Tarai = 1,       // タライ
        TreasureBox = 2, // 宝箱
        Spear = 3,       // 槍
        Arrow = 4,       // 矢
        Pickpocket = 5,  // すり
        BonusEnemy = 6,  // ボーナス敵
        Sawtooth = 7,     // のこ刃
        Script  = 8,      // シナリオ
    }

    /// <summary>
    /// イベント種類
    /// </summary>
    public enum EventType           // @MEMO ※DBに登録してあるイベント種類に合わせて！
    {

        QuestDrop = 1,//クエスト終了時に抽選を行うイベント
    }

    /// <summary>
    /// 賞与の種別ランク
    /// </summary>
    public enum RewardRarity
	{
        /// <summary>
        /// Starts at 1, while Rarity starts at 0, so the two cannot be cast into each other.
        /// </summary>
        Normal = 1,        // 通常アイテム
        Iron = 2,          // アイアンボックス使用アイテム
        Magic = 3,         // マジックボックス使用アイテム
    };

    /// <summary>
    /// ユーザーがアイテムを手に入れた経緯
    /// </summary>
    public enum EventResult
    {
        /// <summary>
        /// None is 1, not 0, so a default-initialized EventResult is not None.
        /// </summary>
        None                = 1,    // 普通に手に入ったわけでないアイテム
        Confiscation        = 2,    // 没収されたアイテム
        RewardBattle        = 3,    // 戦闘の報酬として手に入ったアイテム
        RewardEvent         = 4,    // イベントの報酬で手に入ったアイテム
        RewardBattleEvent   = 5,     // 戦闘とイベントの報酬で手に入ったアイテム
    };

    /// <summary>
    /// ドロップ完了報酬受取状態
    /// </summary>
    public enum DropCompleteState
    {
        /// <summary>
        /// 0 is the default. The values rise in the order collected, then received.
        /// </summary>
        Uncomplete = 0,     // 未収集
        Complete   = 1,     // 収集完了
        Received   = 2,     // 受取完了
    };

    /// <summary>
    /// アイテム種別
    /// </summary>
    public enum ItemCategory
    {
        /// <summary>
        /// All is 0, the default. The single categories run 1 to 10.
        /// </summary>
        All          = 0,   // 全て
        Fragments    = 1,   // かけら
        Avatar       = 2,   // 衣装
        Weapon       = 3,   // 武器
        Stone        = 4,   // ジェム
        Item         = 5,   // アイテム
        Magica       = 6,   // 魔法石
        GachaPoint   = 7,   // ガチャポイント
        BonusStatus  = 8,   // ボーナスステータス
        Chara        = 9,   // キャラ
        FragmentsSlot= 10,  // かけらスロット
    }

    /// <summary>
    /// 特殊ミッション種別
    /// </summary>
    public enum SpecialMissionPeriod
    {
        Daily   = 1,   // デイリー
        Weekly  = 2,   // ウィークリー
        Special = 3,   // スペシャル
        First   = 4,    // 初回
    }


    /// <summary>
    /// 属性
    /// </summary>
    public enum CharaFeature
    {
        Attack      = 1,    // 攻撃(1)
        Defence     = 2,    // 守備(2)
        Technique   = 3,    // 知略(3)
        Toughness   = 4,    // 頑強(4)
        Heel        = 5,    // 技巧(5)
    }

    /// <summary>
    ///  レベルボーナスの種類
    /// </summary>
    public enum LevelBonusType
    {
        /// <summary>
        /// UpHp to UpMnd (1-5) have the same numbers as Hp to Mnd in BonusStatusParam and
        /// WeaponSubParamType, so those stat members match by value. AddSkill and the later members
        /// have no counterpart there.
        /// </summary>
        UpHp = 1,       // HPアップ分
        UpAtk = 2,      // 攻撃力アップ分
        UpDef = 3,      // 防衛力アップ分
        UpTec = 4,      // 技術力アップ分
        UpMnd = 5,      // 精神力アップ分
        AddSkill = 6,   // スキル追加
        SkillLevelUp = 7,   // スキルレベルアップ
        Stone = 8,      // 石数
        FragmentsSlot = 9,  //スロット追加
    }

    /// <summary>
    /// スキルタイプ
    /// </summary>
    public enum SkillType
    {
        /// <summary>
        /// Numbered 1 to 3 with no 0 member.
        /// </summary>
        Status  = 1, // ステータス
        Battle  = 2, // バトル
        Treasure= 3, // 宝箱
    }

    /// <summary>
    /// スキル対象
    /// </summary>
    public enum SkillTarget
    {
        Self     = 1,  // 自己
        Party    = 2,  // 仲間
        Enemy    = 3,  // 敵
        Question = 4,  // 問題
        Dungeon  = 5,  // ダンジョン
    }

    /// <summary>
    /// スキル発動条件種別
    /// </summary>
    public enum SkillConditionType
    {
        /// <summary>
        /// No member has the value 6. A cast from 6 fails Enum.IsDefined, and its ToString prints
        /// "6".
        /// </summary>
        None               = 0,   // 条件指定無し
        SpSkill            = 1,   // 必殺ゲージ「攻撃」スキルと同数
        Correct            = 2,   // 正解時「攻撃」スキルと同数
        CorrectGenre       = 3,   // 正解時「攻撃」スキルのジャンル数と同数
        Wrong              = 4,   // 不正解時間切れ時「攻撃」スキルと同数
        PreAttack          = 5,   // 攻撃前「防御」「被ダメ」「回避率」「技倍」「必殺ゲージ上昇」「防御時のみ発動」のスキル数に応じて増減する(今まで攻撃前状態しか存在しなかったため「防御」等は無くても動くように分岐を無視)
        Guard              = 7,   // 防御時「被ダメ」スキルと同数
        CorrectEnemy       = 8,   // 正解時「被攻撃」スキルと同数
        AttributeHit       = 9,   // 属性一致時「攻撃」スキルと同数
        CorrectHpLess      = 10,  // 正解時自キャラのHPが「被ダメ」スキルのレベル%以下の場合のみ「被ダメ」スキルと同数
        CorrectWrong       = 11,  // 正解と不正解時間切れで「攻撃」スキルと同数
        Start              = 12,  // 開始時「装備スキル」スキルの値が一定数以下の場合にスキル発動(運命)
    }

    /// <summary>
    /// スキル効果分類
    /// </summary>
    public enum SkillEffectType
    {
        /// <summary>
        /// 19 is skipped between CriticalProb and DefIgnore. None at 0 is the default.
        /// </summary>
        None          = 0,   // 効果なし
        Hp            = 1,   // HP
        Atk           = 2,   // 攻撃力
        Def           = 3,   // 防御力
        Tec           = 4,   // 技術力
        Mnd           = 5,   // 精神力
        OutDmg        = 6,   // 計算後ダメージ（自分へ与えるダメージ-相手へ与えるダメージ)
        AtkCounter    = 7,   // ﾊﾟｰｼｮﾅﾙﾎﾞｰﾙ
        Heal          = 8,   // 回復
        BoxRank       = 9,   // 宝箱アイテムの種別ランクダウン
        BoxDrop       = 10,  // 宝箱ドロップ上昇
        SpGauge       = 11,  // 必殺ゲージ上昇
        CancelCounter = 12,  // ｸｾﾄｼﾞﾛｰｽ
        MoreAttack    = 13,  // 乱れ撃ち
        DamageBlock   = 14,  // 第1下限閾値
        AtkCharge     = 15,  // 物理ねばり
        OutDmgCharge  = 16,  // 物理根性
        CriticalProbCharge = 17,  // かくとうGT
        CriticalProb = 18,   // かかと落とし
        DefIgnore = 20,      // 貫通ダメージ
        SpGaugeCharge = 21,  // ひっさつフィロソフィ
        Guts = 22,           // 耐えろ
        ReflectionDamage = 23,   // ビリビリエンド
        DamageToSpGagePercent = 24,  // 生命の暖かさ
        HealCharge = 25,     // キュアレスト
        ChargeSaver = 26,    // 粘り強い相手(チャージを消費しない)
        Exp = 27,            // 経験値上昇
        DamageToSpGageFixed = 28,             // ビリビリ根性
        Attack = 29,         // 攻撃
    }

    /// <summary>
    /// スキル発動範囲分類
    /// </summary>
    public enum SkillRange
    {
        /// <summary>
        /// Fixed is 1 and Percent is 2. There is no 0 member.
        /// </summary>
        Fixed   = 1,    // 固定
        Percent = 2,    // 割合
    }

    /// <summary>
    /// スキルの重複有効種別
    /// </summary>
    public enum SkillGroupType
    {
        /// <summary>
        /// Disable is 1, so a default-initialized SkillEffectDetail.enable_duplication holds the
        /// unnamed 0, not Disable.
        /// </summary>
        Disable = 1,    // 対象無し
        All     = 2,    // 全て
        Member  = 3,    // メンバー毎
    }

    /// <summary>
    /// 戦闘ボイスの状況
    /// </summary>
    public enum BattleVoiceSituationType
    {
        /// <summary>
        /// Values are sparse (5-8, 12, 13, 16-19), so a cast from any other number is undefined.
        /// </summary>
        Attack          = 5,
        Damage          = 6,
        SpSkill         = 7,
        UnizonFinish    = 8,
        BattleWin       = 12,
        BattleLose      = 13,
        Mvp             = 16,
        UnisonStart     = 17,
        FragmentsCutin  = 18,
        MultiGreeting   = 19,
    }

    /// <summary>
    /// 課金の購入種別
    /// </summary>
    public enum Billing
    {
        /// <summary>
        /// Unlimited is 0 and is the default of an unset field.
        /// </summary>
        PurchaseKindUnlimited       = 0,
        PurchaseKindLimited         = 1,
        PurchaseKindLimitedDaily    = 2,
    }

    public enum BonusStatusParam
    {
        /// <summary>
        /// None is 0 and is the default. The stats 1-5 line up by value with WeaponSubParamType.
        /// </summary>
        None = 0,
        Hp   = 1,
        Atk  = 2,
        Def  = 3,
        Tec  = 4,
        Mnd  = 5,
    }

    /// <summary>
    /// バフアイコンの種類
    /// </summary>
    public enum BuffIconType
    {
        /// <summary>
        /// Icon kinds run 1 to 4.
        /// </summary>
        CountDown = 1,
        Stack     = 2,
        Condition = 3,
        Usually   = 4,
    }

    /// <summary>
    /// キャラID
    /// </summary>
    public enum CharaId
    {
        /// <summary>
        /// Invalid is -1 so that "no character" differs from Leon. Leon holds 0 and is therefore
        /// also the default of an unset CharaId field, for example in CharacterSkillDetail.
        /// </summary>
        Invalid  = -1,
        Leon     = 0,
        Serious  = 1,
        Kaile    = 2,
        Lask     = 3,
        Thanders = 4,
        Taiga    = 5,
        Yu       = 6,
        Hald     = 7,
        Rick     = 8,
        Ruquia   = 9,
        Shalon   = 10,
        Clala    = 11,
        Aloe     = 12,
        Malariya = 13,
        Yuri     = 14,
        Yangyang = 15,
        Riel     = 16,
        Aiko     = 17,
        Media    = 18,
        Myu      = 19,
        Maya     = 20,
    }

    public enum CirclePost
    {
        /// <summary>
        /// Normal is 0 and is the default. Invalid at -1 marks no post.
        /// </summary>
        Invalid   = -1,
        Normal    = 0,
        Leader    = 1,
        SubLeader = 2,
    }

    public enum CircleType
    {
        Agreement = 1,
        Free      = 2,
        NoMember  = 3,
    }

    public enum CompositinMode
    {
        FragmentsComposition = 1,
        FragmentsLimitBreak  = 2,
    }

    public enum DigQuizStatusParam
    {
        /// <summary>
        /// WrongCountZako and IntentionallyTimeUpCount are both 100, so ToString on either may
        /// print the other's name. Read these by name and cast to int.
        /// </summary>
        WrongCountZako           = 100,
        WrongCountBoss           = 200,
        IntentionallyTimeUpCount = 100,
        QuestionsCountMulti      = 300,
    }

    public enum DistributionReason
    {
        Compensation = 1,
        DlCount      = 2,
        Amusement    = 3,
    }

    public enum DungeonApType
    {
        Heart = 1,
        Point = 2,
    }

    public enum DungeonResumeStatus
    {
        None        = 0,
        Start       = 1,
        Quest       = 2,
        Result      = 3,
        FirstResult = 4,
    }

    public enum EarlyAnswerStatus
    {
        /// <summary>
        /// These two members are numeric settings, not states, so reading one needs an int cast.
        /// </summary>
        DamageUpRatio = 100,
        PinchTime     = 5,
    }

    public enum EventQuestDropItem
    {
        ItemId = 101,
    }

    public enum FragmentsBonusSettings
    {
        FragmentsBonusLevelConstant = 5,
    }

    public enum FragmentsEmblemBonus
    {
        /// <summary>
        /// The bonus is keyed by rarity name. SuperSuperRare is 10 here while Rarity.SuperSuperRare
        /// is 3, so match members by name, not by value.
        /// </summary>
        Normal         = 1,
        Rare           = 3,
        SuperRare      = 5,
        SuperSuperRare = 10,
        UltimateRare   = 20,
    }

    public enum FragmentsLevelUpSetting
    {
        /// <summary>
        /// One enum holds exp thresholds, a coefficient and rate, composite item ids and item exp.
        /// No two values repeat, so every number maps back to a single name.
        /// </summary>
        LevelUpExpNormal            = 80,
        LevelUpExpRare              = 240,
        LevelUpExpSuperRare         = 960,
        LevelUpExpSuperSuperRare    = 4000,
        LevelUpExpUltimateRare      = 8000,
        LevelUpCoeff                = 5,
        LevelUpReductionRate        = 20,
        /// <summary>
        /// The ids run 300001 plus the Rarity value. For example, SuperRare (2) gives 300003.
        /// </summary>
        CompositeItemNormal         = 300001,
        CompositeItemRare           = 300002,
        CompositeItemSuperRare      = 300003,
        CompositeItemSuperSuperRare = 300004,
        CompositeItemUltimateRare   = 300005,
        ItemExpNormal               = 2400,
        ItemExpRare                 = 7200,
        ItemExpSuperRare            = 14400,
        ItemExpSuperSuperRare       = 36000,
        ItemExpUltimateRare         = 108000,
    }

    public enum FragmentsLimitBreakItemSetting
    {
        /// <summary>
        /// The colour item ids equal 200000 plus the Emblem value: Red 1 → 200001, Blue 2 → 200002,
        /// Green 3 → 200003. LimitBreakNeedNum shares this enum.
        /// </summary>
        RedItemId         = 200001,
        BlueItemId        = 200002,
        GreenItemId       = 200003,
        LimitBreakNeedNum = 25,
    }

    public enum FragmentsLimitBreakPrice
    {
        /// <summary>
        /// Prices exist for levels 1 to 4, the same count as LimitBreakMaxLevel.
        /// </summary>
        LimitBreakLevel1 = 3000,
        LimitBreakLevel2 = 10000,
        LimitBreakLevel3 = 25000,
        LimitBreakLevel4 = 50000,
    }

    public enum FragmentsLimitBreakRateSetting
    {
        /// <summary>
        /// Has five entries, for levels 0 to 4, one more than the price table because level 0 is
        /// included.
        /// </summary>
        LimitBreakRate0 = 100,
        LimitBreakRate1 = 105,
        LimitBreakRate2 = 110,
        LimitBreakRate3 = 120,
        LimitBreakRate4 = 140,
    }

    public enum FragmentsLimitBreakSettings
    {
        LimitBreakMaxLevel = 4,
    }

    public enum FragmentsMaxSkillLevelSetting
    {
        /// <summary>
        /// Per-rarity maxima rise 3, 4, 5, 6, 8. FragmentsSkillLevelConstant sits in the same enum
        /// as a separate setting.
        /// </summary>
        NormalSkill                 = 3,
        RareSkill                   = 4,
        SuperRareSkill              = 5,
        SuperSuperRareSkill         = 6,
        UltimateRareSkill           = 8,
        FragmentsSkillLevelConstant = 15,
    }

    public enum FragmentsReleaseStatus
    {
        Point = 5,
    }

    public enum FragmentsSellSettings
    {
        /// <summary>
        /// Base sell prices rise with rarity, from 10 for Normal to 500 for UltimateRare.
        /// </summary>
        SellPriceBaseNormal         = 10,
        SellPriceBaseRare           = 30,
        SellPriceBaseSuperRare      = 60,
        SellPriceBaseSuperSuperRare = 120,
        SellPriceBaseUltimateRare   = 500,
    }

    /// <summary>
    /// ガチャのコスト種別
    /// </summary>
    public enum GachaCostType
    {
        /// <summary>
        /// None is 0. Stone, Kiseki and Ticket share names with GachaLayoutType but not values
        /// (Stone is 2 here and 4 there).
        /// </summary>
        None   = 0,
        Paid   = 1,
        Stone  = 2,
        Kiseki = 3,
        Ticket = 4,
    }

    /// <summary>
    /// 入手経路
    /// </summary>
    public enum GetReason
    {
        /// <summary>
        /// 9 and 11 are unused, so casts from them are undefined.
        /// </summary>
        Vendor            = 1,
        QuestDrop         = 2,
        QuestClear        = 3,
        QuestFirstTime    = 4,
        QuestMission      = 5,
        SpecialMission    = 6,
        LoginBonus        = 7,
        QuestDropComplete = 8,
        Achievement       = 10,
        FreeGacha         = 12,
        Gacha             = 13,
        Event             = 14,
        Scenario          = 15,
        Chara             = 16,
        UserCreate        = 17,
        AddTrunkSize      = 18,
        WeaponSell        = 19,
        FragmentsSell     = 20,
        Multi             = 21,
        EventDrop         = 22,
    }

    public enum MailStatus
    {
        /// <summary>
        /// Invalid is 0, so an unset status is Invalid, not Unread.
        /// </summary>
        Invalid  = 0,
        Unread   = 1,
        Read     = 2,
        Reply    = 3,
        TimeOver = 4,
        Delete   = 5,
    }

    public enum MailType
    {
        Vendor          = 1,
        CircleRequest   = 2,
        CircleInvite    = 3,
        CircleMyRequest = 4,
    }

    public enum MultiRoomStatus
    {
        /// <summary>
        /// Vacancy is 0 and is the default room state.
        /// </summary>
        Vacancy     = 0,
        Created     = 1,
        MatchingEnd = 2,
    }

    public enum NotificationType
    {
        DropComplete = 1,
        SpMission    = 2,
        MultiCount   = 3,
        GetItem      = 4,
        OpenScenario = 5,
    }

    public enum Platform
    {
        /// <summary>
        /// Numbered 1 to 3 with no 0 member.
        /// </summary>
        Iphone  = 1,
        Android = 2,
        Other   = 3,
    }

    /// <summary>
    /// プラットフォーム毎の実績の達成の仕方
    /// </summary>
    public enum PlatformAchievementType
    {
        /// <summary>
        /// AchievementDetail.platform_check_type holds this type, so a row that leaves it unset
        /// reads as Flg.
        /// </summary>
        Flg = 0,
        Add = 1,
    }

    public enum PresentSort
    {
        /// <summary>
        /// Default is 0 and is also the default value.
        /// </summary>
        Default  = 0,
        Old      = 1,
        Limit    = 2,
        LimitOld = 3,
    }

    public enum PresentboxSetting
    {
        MaxQuantity = 1000,
    }

    public enum RecoveryAmount
    {
        Ap = 100,
    }

    public enum RecoveryStone
    {
        Num = 100,
    }

    public enum StatusItemId
    {
        /// <summary>
        /// Ids are sparse (2-4, 50, 51).
        /// </summary>
        Magica         = 2,
        FragmentsTrunk = 3,
        WeaponTrunk    = 4,
        Kiseki         = 50,
        KisekiPiece    = 51,
    }

    public enum StoneConsume
    {
        /// <summary>
        /// Both members equal 100, so ToString on that value may return either name.
        /// </summary>
        BattleContinue = 100,
        BattleReturn   = 100,
    }

    /// <summary>
    /// Inside namespace QmaEnums, the simple name TimeSpan resolves to this enum before the using
    /// System import. Code here needs System.TimeSpan to reach the framework type.
    /// </summary>
    public enum TimeSpan
    {
        StaminaRecover = 180,
    }

    public enum TipsType
    {
        /// <summary>
        /// Numeric order differs from listing order: Tutorial004 and Tutorial005 are 12 and 13,
        /// after BattleEndLose at 11.
        /// </summary>
        Tutorial000             = 1,
        Tutorial001             = 2,
        Tutorial002             = 3,
        Tutorial003             = 4,
        Tutorial004             = 12,
        Tutorial005             = 13,
        TutorialFreeTitleMypage = 5,
        TitleMypage             = 6,
        StartBattle             = 7,
        StartWeeklyBattle       = 8,
        StartMulti              = 9,
        BattleEndWin            = 10,
        BattleEndLose           = 11,
        Other                   = 100,
    }

    /// <summary>
    /// 遷移先
    /// </summary>
    public enum TransitionTarget
    {
        /// <summary>
        /// None is 0 and is the default. The targets run contiguously from 1 to 16.
        /// </summary>
        None                 = 0,
        GachaTop             = 1,
        WorldMap             = 2,
        FragmentsComposition = 3,
        WeaponComposition    = 4,
        WeeklyDungeonTop     = 5,
        WiseMansTrial        = 6,
        ScenarioTop          = 7,
        CharacterSelect      = 8,
        Market               = 9,
        ShopGem              = 10,
        GachaOpening         = 11,
        GachaTimesale        = 12,
        GachaEvent           = 13,
        GachaGem             = 14,
        GachaKiseki          = 15,
        GachaTicket          = 16,
    }

    public enum TutorialInterruptType
    {
        /// <summary>
        /// Contiguous from 1 to 19 with no 0 member.
        /// </summary>
        NewStudent          = 1,
        MainStory           = 2,
        BeginnerMission     = 3,
        OnceGacha           = 4,
        StudentStory        = 5,
        FragmentsMerge      = 6,
        Album               = 7,
        WeaponChange        = 8,
        WeeklyDungeon       = 9,
        ShopChange          = 10,
        FragmentsLimitbreak = 11,
        Mission             = 12,
        OtokuGacha          = 13,
        StudentTypeSkill    = 14,
        StudentTypeMagic    = 15,
        CharaGrow           = 16,
        QuestCapture        = 17,
        DropReward          = 18,
        ChallangeHard       = 19,
    }

    public enum TutorialStep
    {
        /// <summary>
        /// Values rise in listed order, so comparing two steps as ints follows their sequence. For
        /// example, SetWeapon (800) &lt; MypageToWorldmap (900).
        /// </summary>
        None                 = 0,
        Start                = 10,
        FirstBattle          = 100,
        ReviveRemainQuiz     = 200,
        MypageToCharadetail  = 500,
        SetFragments         = 600,
        TotalPower           = 700,
        SetWeapon            = 800,
        MypageToWorldmap     = 900,
        SecondBattle         = 1000,
        ReceiveTitleReward   = 1100,
        MypageToGacha        = 1300,
        InputName            = 1400,
        StartBeginnerMission = 2000,
        /// <summary>
        /// FreeStart is an alias with the same value, 2000. ToString on 2000 may print either name.
        /// </summary>
        FreeStart            = StartBeginnerMission,
        StartMission         = 9000,
        ClearDungeon1        = 9100,
        ClearDungeon2        = 9200,
        ClearDungeon3        = 9300,
        End                  = 9900,
    }

    public enum WeaponCompositeSettings
    {
        MixExpBase          = 100,
        MixExpCoeff         = 5,
        MixExpReductionRate = 30,
        MixCostDefaultValue = 500,
        MixCostUpValue      = 1000,
    }

    public enum WeaponFragmentsCompositePriceSetting
    {
        /// <summary>
        /// Prices rise with each composite count, from 3000 to 60000.
        /// </summary>
        WeaponFragmentsComposite1st     = 3000,
        WeaponFragmentsComposite2nd     = 5000,
        WeaponFragmentsComposite3rd     = 10000,
        WeaponFragmentsComposite4th     = 20000,
        WeaponFragmentsComposite5th     = 40000,
        WeaponFragmentsComposite5thPlus = 60000,
    }

    public enum WeaponLevelSettings
    {
        LevelMax = 99,
    }

    public enum WeaponSellSettings
    {
        /// <summary>
        /// Six tiers, numbered Rare1 to Rare6.
        /// </summary>
        SellPriceBaseRare1 = 150,
        SellPriceBaseRare2 = 350,
        SellPriceBaseRare3 = 500,
        SellPriceBaseRare4 = 850,
        SellPriceBaseRare5 = 1350,
        SellPriceBaseRare6 = 2500,
    }

    public enum WeaponSubParamType
    {
        Hp  = 1,
        Atk = 2,
        Def = 3,
        Tec = 4,
        Mnd = 5,
    }

    public enum WeekDay
    {
        /// <summary>
        /// Sunday 0 to Saturday 6 match System.DayOfWeek numbering, so a cast between them works
        /// for those seven. All at 7 has no DayOfWeek counterpart.
        /// </summary>
        Sunday    = 0,
        Monday    = 1,
        Tuesday   = 2,
        Wednesday = 3,
        Thursday  = 4,
        Friday    = 5,
        Saturday  = 6,
        All       = 7,
    }

    public enum WorldDungeonType
    {
        /// <summary>
        /// Numbered 1 to 4 with no 0 member.
        /// </summary>
        Single   = 1,
        Multi    = 2,
        WeekDay  = 3,
        Seasonal = 4,
    }
}
