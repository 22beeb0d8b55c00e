/*
 * Declares int-backed enums for scenario kind and read state, character-event effect timing, asset
 * bundle tags, scenario asset kinds and play timing, NPC area and timing, and battle parameter
 * keys. Where a member has no explicit value, C# gives it one more than the member before it.
 */
namespace QmaEnums
{
    public enum ScenarioType
    {
        Tutorial       = 0, 
        Main           = 1,
        Fragments      = 2,
        Introduction   = 3,
    }

    public enum ScenarioStatus
    {
        Unread = 0,
        Read   = 1,
        Reward = 2,
    }

    public enum ChEvEffectTiming
    {
        FirstTalkTime     = 0,
        BeforeHearingTime = 1,
        HearingTime       = 2,
    }

    public enum AssetsBundleTag
    {
        Chara = 1,      // キャラクター関連のアセットバンドル
        /// <summary>
        /// System is implicitly 2. Scenario and Other jump to 11 and 99. No member is 0, so a
        /// default-initialized field holds an unnamed value.
        /// </summary>
        System,         // システム系アセットバンドル
        Scenario = 11,  // シナリオ系のアセットバンドル
        Other   = 99,   // それ以外
    }

    public enum ScenarioAssetKind
    {
        Character = 0,  // キャラ
        Bg = 1,         // 背景
        PopupImage = 2, // ポップアップ画像
    }

    public enum ScenarioPlayTiming
    {
        QuestBefore = 1,    // クエスト開始前
        QuestAfter  = 2,    // クエスト終了後
    }


    public enum NpcArea
    {
        None = 0,        // エリア指定無し
        Labo = 1,        // 研究室
        /// <summary>
        /// Market and Student are implicitly 2 and 3, after Labo at 1.
        /// </summary>
        Market,          // ショップ
        Student,         // 学生
    }

    public enum NpcTiming
    {
        First = 0,          // 最初
        Free = 1,           // 待機中
        Normal = 2,         // ノーマル
    }

        public enum BattleParam
    {
        // 1と2は旧仕様の割合攻撃だったので飛ばしてます。
        SpAddBaseAtkPc = 3, // 必殺ゲージ増加が基礎攻撃力物理攻撃で受けた時の%割合増加量
        SpAddBaseOtherPc = 4,       // 必殺ゲージ増加が基礎攻撃力物理攻撃以外で受けた時の%割合増加量
        SpAddLimit = 5,             // 必殺ゲージ増加値制限
        SpAddCoefWeakSkillgran = 6, // 必殺ゲージ増加系スキルグラン計算係数
    };
}
