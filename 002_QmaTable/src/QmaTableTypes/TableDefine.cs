using UnityEngine;

namespace QmaTableTypes
{
    /// <summary>
    /// アチーブメント詳細テーブル.
    /// </summary>
    [System.Serializable]
    public struct AchievementDetail
    {
        /// <summary>
        /// 実績ID.
        /// </summary>
        public uint achievement_id;
        /// <summary>
        /// カテゴリ.
        /// </summary>
        public uint category ;
        /// <summary>
        /// タイプ.
        /// </summary>
        public uint type ;
        /// <summary>
        /// ミッション達成に必要な数値.
        /// </summary>
        public uint need_num ;        
        /// <summary>
        /// ミッション名.
        /// </summary>
        public string mission_name ;
        /// <summary>
        /// 報酬ID.
        /// </summary>
        public uint reward_id ;
        /// <summary>
        /// android用の実績ID.
        /// </summary>
        public string android_id;
        /// <summary>
        /// iOS用の実績ID.
        /// </summary>
        public string ios_id;        
        /// <summary>
        /// プラットフォーム毎の達成の仕方.
        /// </summary>
        public QmaEnums.PlatformAchievementType platform_check_type;
    }

    /// <summary>
    ///  アルバムレベル詳細テーブル.
    /// </summary>
    [System.Serializable]
    public struct AlbumLevelDetail
    {
        /// <summary>
        ///  レアリティ.
        /// </summary>
        public uint rarity;

        /// <summary>
        ///  レベル.
        /// </summary>
        public uint level;

        /// <summary>
        ///  必要ゲージ.
        /// </summary>
        public uint gauge;
    }

    /// <summary>
    /// アセットバンドル情報テーブル
    /// </summary>
    [System.Serializable]
    public struct AssetsbundleDetail
    {
        /// <summary>
        /// タグ
        /// </summary>
        public string tag;
        /// <summary>
        /// 優先度
        /// </summary>
        public uint priority;
        /// <summary>
        /// abデータ
        /// </summary>
        public string abdata;
        /// <summary>
        /// ベースパス
        /// </summary>
        public string base_path;
    }
 
    /// <summary>
    /// 戦闘背景詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct BattleBgDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public uint   id ;

        /// <summary>
        /// 名称
        /// </summary>
        public string name ;

        /// <summary>
        /// アセット名
        /// </summary>
        public string asset_name ;
    }

    /// <summary>
    /// 戦闘画面のボーナスパラメータ
    /// </summary>
    [System.Serializable]
    public struct BattleParamDetail
    {
        /// <summary>
        /// バトルパラメータ
        /// </summary>
        public QmaEnums.BattleParam param;
        /// <summary>
        /// 値
        /// </summary>
        public int                  value;
    }

    /// <summary>
    /// 戦闘ボイス詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct BattleVoiceDetail
    {
        /// <summary>
        /// 状況
        /// </summary>
        public QmaEnums.BattleVoiceSituationType    situation ;

        /// <summary>
        /// ボイスデータ
        /// </summary>
        public string                               voice ;
    }

    /// <summary>
    /// Bot優秀度管理テーブル
    /// </summary>
    [System.Serializable]
    public struct BotExcellenceDetail
    {
        /// <summary>
        /// 優秀度ID
        /// </summary>
        public uint excellence_id;

        /// <summary>
        /// 正答率MIN
        /// </summary>
        public uint accuracy_rate_min;

        /// <summary>
        /// 正答率MAX
        /// </summary>
        public uint accuracy_rate_max;
    }

    /// <summary>
    /// Bot個性管理テーブル
    /// </summary>
    [System.Serializable]
    public struct BotPersonalityDetail
    {
        /// <summary>
        /// 個性ID
        /// </summary>
        public uint personality_id ;

        /// <summary>
        /// 通常問題制限時間最小
        /// </summary>
        public float normal_think_time_min ;

        /// <summary>
        /// 通常問題制限時間最大
        /// </summary>
        public float normal_think_time_max;

        /// <summary>
        /// ユニゾン問題制限時間最小
        /// </summary>
        public float unison_think_time_min;        

        /// <summary>
        /// ユニゾン問題制限時間最大
        /// </summary>
        public float unison_think_time_max;
    }

    /// <summary>
    /// バフアイコン詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct BuffIconDetail
    {
        /// <summary>
        /// スキルid
        /// </summary>
        public uint skill_id;

        /// <summary>
        /// バフの種類
        /// </summary>
        public QmaEnums.BuffIconType buff_type;
    }

    /// <summary>
    /// キャラクター詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct CharacterLevelDetail
    {
        /// <summary>
        /// レベル.
        /// </summary>
        public uint level ;
        /// <summary>
        /// 必要経験値.
        /// </summary>
        public uint need_exp ;
        /// <summary>
        /// 解放number.
        /// </summary>
        public uint release ;
    }

    /// <summary>
    /// キャラクタースキル詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct CharacterSkillDetail
    {
        /// <summary>
        /// キャラID
        /// </summary>
        public QmaEnums.CharaId chara_id;

        /// <summary>
        /// 到達レベル
        /// </summary>
        public uint level;

        /// <summary>
        /// バフ種類
        /// </summary>
        public QmaEnums.LevelBonusType category;

        /// <summary>
        /// ボーナス値
        /// </summary>
        public uint bonus;
    }

   /// <summary>
    /// 共通レベル詳細.
    /// </summary>
    [System.Serializable]
    public struct CommonLevelDetail
    {
        /// <summary>
        /// レベル.
        /// </summary>
        public uint level ;
        /// <summary>
        /// 経験値・次のレベルに必要経験値.
        /// </summary>
        public uint need_exp;
    }

    /// <summary>
    /// ダンジョンドロップ完了詳細.
    /// </summary>
    [System.Serializable]
    public struct DungeonDropCompleteDetail
    {
        /// <summary>
        /// ダンジョンID.
        /// </summary>
        public uint dungeon_id;
        /// <summary>
        /// 難易度.
        /// </summary>
        public QmaEnums.DungeonDifficulty difficulty;
        /// <summary>
        /// 報酬ID.
        /// </summary>
        public uint reward_id;
    }
    /// <summary>
    /// ダンジョンドロップテーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonDropDetail
    {
        /// <summary>
        /// ダンジョンID.
        /// </summary>
        public uint dungeon_id;

        /// <summary>
        /// 難易度.
        /// </summary>
        public uint         difficulty;

        /// <summary>
        /// ドロップID.
        /// </summary>
        public uint         drop_id;

        /// <summary>
        /// クエストID.
        /// </summary>
        public uint         quest_id;

        /// <summary>
        /// 報酬ID.
        /// </summary>
        public uint         reward_id;

        /// <summary>
        /// 報酬の宝箱ランク
        /// </summary>
        public uint box_rarity;

        /// <summary>
        /// ドロップ報酬の確率
        /// </summary>
        public uint prob;

        /// <summary>
        /// ドロップ報酬の確率(ボス)
        /// </summary>
        public uint boss_prob;
    }

    /// <summary>
    /// ダンジョンイベント詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonEventDetail
    {
        /// <summary>
        /// イベントID
        /// </summary>
        public uint event_id;

        /// <summary>
        /// イベント名
        /// </summary>
        public string name;

        /// <summary>
        /// イベント説明文
        /// </summary>
        public string description;

        /// <summary>
        /// イベント種類
        /// </summary>
        public QmaEnums.DungeonEventType event_type;

        /// <summary>
        /// エネミーID１
        /// </summary>
        public uint monster_id1;

        /// <summary>
        /// エネミーID２
        /// </summary>
        public uint monster_id2;

        /// <summary>
        /// エネミーID３
        /// </summary>
        public uint monster_id3;

        /// <summary>
        /// 敵の強化ランク
        /// </summary>
        public int enhancement_rank;

        /// <summary>
        /// 報酬の宝箱数
        /// </summary>
        public uint reward_num;

        /// <summary>
        /// ダメージ
        /// </summary>
        public string damage;

        /// <summary>
        /// 確率
        /// </summary>
        public string prob;

        /// <summary>
        /// その他情報
        /// </summary>
        public string extra;
    }

    /// <summary>
    /// ダンジョンイベント確率テーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonEventProbDetail
    {
        /// <summary>
        /// イベントグループID
        /// </summary>
        public uint group_id;
        /// <summary>
        /// イベントID
        /// </summary>
        public uint event_id;

        /// <summary>
        /// イベントグループ毎の確率
        /// </summary>
        public uint prob;
    }

    /// <summary>
    /// ダンジョンシナリオ設定テーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonFloorScenarioDetail
    {
        /// <summary>
        /// クエストID
        /// </summary>
        public uint quest_id;

        /// <summary>
        /// 種別
        /// </summary>
        public QmaEnums.ScenarioPlayTiming type;

        /// <summary>
        /// シナリオID
        /// </summary>
        public uint scenario_id;
    }

    /// <summary>
    /// ダンジョンミッション詳細テーブル.
    /// </summary>
    [System.Serializable]
    public struct DungeonMissionDetail
    {
        /// <summary>
        /// クエストID.
        /// </summary>
        public uint quest_id;
        /// <summary>
        /// 難易度.
        /// </summary>
        public QmaEnums.DungeonDifficulty difficulty;
        /// <summary>
        /// contents_dungeons.stage_no.
        /// </summary>
        public uint no;
        /// <summary>
        /// 題目.
        /// </summary>
        public string title;
        /// <summary>
        /// 条件.
        /// </summary>
        public uint type;
        /// <summary>
        /// 指定数.
        /// </summary>
        public uint need_num;
        /// <summary>
        /// 報酬ID.
        /// </summary>
        public uint reward_id;
    }

    /// <summary>
    /// モンスター詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonMonsterDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public uint monster_id;

        /// <summary>
        /// 名称
        /// </summary>
        public string name;

        /// <summary>
        /// エンブレムID
        /// </summary>
        public uint emblem_id;

        /// <summary>
        /// HP加算値
        /// </summary>
        public uint hp;

        /// <summary>
        /// ATK加算値
        /// </summary>
        public uint atk;

        /// <summary>
        /// DEF加算値
        /// </summary>
        public uint def;

        /// <summary>
        /// 最初のカウンター値
        /// </summary>
        public uint first_counter;

        /// <summary>
        /// クイズごとのアップ値
        /// </summary>
        public uint atk_counter;

        /// <summary>
        /// 怒る体力（千分率）
        /// </summary>
        public uint angry_hp;

        /// <summary>
        /// カウンタを減らすかどうか.
        /// </summary>
        public bool counter_flag;

        /// <summary>
        /// ボスフラグ.
        /// </summary>
        public bool boss;

        /// <summary>
        /// 受けるダメージを固定する.
        /// </summary>
        public uint fix_receive_damage;

        /// <summary>
        /// カットイン
        /// </summary>
        public string cutin;

        /// <summary>
        /// 開始時喋る
        /// </summary>
        public string start_talk;

        /// <summary>
        /// ボスのHPが半分になった時に喋る.
        /// </summary>
        public string hp_down1_talk;

        /// <summary>
        /// ボスのHPが減った時に喋る.
        /// </summary>
        public string hp_down2_talk;
        
        /// <summary>
        /// 死亡時喋る.
        /// </summary>
        public string dead_talk;

        /// <summary>
        /// prefab名
        /// </summary>
        public string prefab_name;
    }

    /// <summary>
    /// モンスターエンブレム詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonMonsterEmblemDetail
    {
        /// <summary>
        /// エンブレムID
        /// </summary>
        public uint emblem_id;

        /// <summary>
        /// エンブレムボーナスの追加HP
        /// </summary>
        public uint hp;

        /// <summary>
        /// エンブレムの色
        /// </summary>
        public QmaEnums.Emblem emblem;
    }

    /// <summary>
    /// モンスター強化値詳細テーブル.
    /// </summary>
    [System.Serializable]
    public struct DungeonMonsterEnhancementDetail
    {
        /// <summary>
        /// 強化ID.
        /// </summary>
        public uint enhancement_id;

        /// <summary>
        /// 最小体力.
        /// </summary>
        public uint hp_min;

        /// <summary>
        /// 最大体力.
        /// </summary>
        public uint hp_max;

        /// <summary>
        /// 最小攻撃力.
        /// </summary>
        public uint atk_min;

        /// <summary>
        /// 最大攻撃力.
        /// </summary>
        public uint atk_max;

        /// <summary>
        /// 最小DEF.
        /// </summary>
        public uint def_min;

        /// <summary>
        /// 最大DEF.
        /// </summary>
        public uint def_max;

        /// <summary>
        /// 最初のカウンター値.
        /// </summary>
        public int first_counter;

        /// <summary>
        /// 追加カウンター値.
        /// </summary>
        public int atk_counter;
    }

    /// <summary>
    /// モンスター出現確率テーブル.
    /// </summary>
    [System.Serializable]
    public struct DungeonMonsterProbDetail
    {
        /// <summary>
        /// グループID.
        /// </summary>
        public uint group_id;

        /// <summary>
        /// モンスターID.
        /// </summary>
        public uint monster_id;

        /// <summary>
        /// グループ内確率.
        /// </summary>
        public uint prob;
    }

    /// <summary>
    /// ダンジョンルーム詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct DungeonRoomDetail
    {
        /// <summary>
        /// QUEST ID
        /// </summary>
        public uint quest_id ;

        /// <summary>
        /// 難易度
        /// </summary>
        public QmaEnums.DungeonDifficulty difficulty;

        /// <summary>
        /// 部屋ID
        /// </summary>
        public uint room_id;

        /// <summary>
        /// 部屋タイプ
        /// </summary>
        public QmaEnums.DungeonRoomType type ;

        /// <summary>
        /// モンスターグループID
        /// </summary>
        public uint monster_group_id;

        /// <summary>
        /// 強化ID
        /// </summary>
        public uint enhancement_id;

        /// <summary>
        /// イベントグループID
        /// </summary>
        public uint event_group_id;

        /// <summary>
        /// ボーナス経験値（キャラ）.
        /// </summary>
        public uint chara_exp;

        /// <summary>
        /// ボーナス経験値(かけら)
        /// </summary>
        public uint fragments_exp;

        /// <summary>
        /// 戦闘背景ID
        /// </summary>
        public uint bg_id;

        /// <summary>
        /// BGM名
        /// </summary>
        public string bgm_id ;
    }

    /// <summary>
    /// イベントシナリオテーブル
    /// </summary>
    [System.Serializable]
    public struct EvEventScenarioDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public uint   scenario_id;

        /// <summary>
        /// タイプ
        /// </summary>
        public uint   type;

        /// <summary>
        /// バージョン
        /// </summary>
        public uint   version;

        /// <summary>
        /// 章
        /// </summary>
        public uint   chapter;

        /// <summary>
        /// 番
        /// </summary>
        public uint   number;

        /// <summary>
        /// 解放条件
        /// </summary>
        public uint need_open;

        /// <summary>
        /// 題名
        /// </summary>
        public string title ;

        /// <summary>
        /// ファイル名
        /// </summary>
        public string script;
    }     

    /// <summary>
    /// かけらボーナス詳細.
    /// </summary>
    [System.Serializable]
    public struct FragmentsBonusDetail
    {
        /// <summary>
        /// ボーナスID.
        /// </summary>
        public uint lv_bonus_id ;
        /// <summary>
        /// レベル.
        /// </summary>
        public uint level ;
        /// <summary>
        /// バフの種類.
        /// </summary>
        public QmaEnums.LevelBonusType category;
        /// <summary>
        /// ボーナス.
        /// </summary>
        public uint bonus ;
    }

    /// <summary>
    /// かけら限界突破詳細.
    /// </summary>
    [System.Serializable]
    public struct FragmentsLimitBreakDetail
    {
        /// <summary>
        /// レアリティ.
        /// </summary>
        public uint rarity ;
        /// <summary>
        /// 限界突破回数.
        /// </summary>
        public uint limit_break_num ;
        /// <summary>
        /// 限界突破最大レベル.
        /// </summary>
        public uint max_level ;
        /// <summary>
        /// 必要アイテム.
        /// </summary>
        public uint cost ;
    }

    /// <summary>
    /// かけらスロット詳細テーブル.
    /// </summary>
    [System.Serializable]
    public struct FragmentsWeaponSlotDetail
    {
        /// <summary>
        /// id.
        /// </summary>
        public uint fragments_id ;
        /// <summary>
        /// 番号.
        /// </summary>
        public uint no ;
        /// <summary>
        /// スキルID.
        /// </summary>
        public uint skill_id ;
        /// <summary>
        /// 抽選確率.
        /// </summary>
        public uint prob ;
    }

    /// <summary>
    /// アイテム詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct ItemDetail
    {
        /// <summary>
        /// アイテムID
        /// </summary>
        public uint item_id;

        /// <summary>
        /// アイテム名
        /// </summary>
        public string name;

        /// <summary>
        /// アイテム説明
        /// </summary>
        public string description;

        /// <summary>
        /// アイテム概要
        /// </summary>
        public string summary;

        /// <summary>
        /// 種別
        /// </summary>
        public uint kind;

        /// <summary>
        /// ソートID
        /// </summary>
        public uint sort_id;

        /// <summary>
        /// 所持数最大数
        /// </summary>
        public uint possession_max;

        /// <summary>
        /// prefab名
        /// </summary>
        public string prefab_name;
    }

    /// <summary>
    /// マルチかけら抽選詳細.
    /// </summary>
    [System.Serializable]
    public struct MultiFragmentsDetail
    {
        /// <summary>
        /// レアリティ
        /// </summary>
        public QmaEnums.Rarity  rarity ;
        /// <summary>
        /// かけらID.
        /// </summary>
        public uint fragments_id ;
        /// <summary>
        /// 確率.
        /// </summary>
        public uint prob ;
    }
    

    /// <summary>
    /// マルチクイズレベル.
    /// </summary>
    [System.Serializable]
    public struct MultiQuizLevelDetail
    {
        /// <summary>
        /// レアリティ.
        /// </summary>
        public QmaEnums.Rarity rarity;
        /// <summary>
        /// クイズ難易度.
        /// </summary>
        public uint quiz_difficulty;
        /// <summary>
        /// ユニゾンクイズ難易度.
        /// </summary>
        public uint unison_quiz_difficulty;
    }

    /// <summary>
    /// マルチ部屋詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct MultiRoomDetail
    {
        /// <summary>
        /// レアリティ.
        /// </summary>
        public QmaEnums.Rarity             rarity;

        /// <summary>
        /// レベル
        /// </summary>
        public uint                        level;

        /// <summary>
        /// エンブレム
        /// </summary>
        public QmaEnums.Emblem             emblem;

        /// <summary>
        /// モンスターグループID
        /// </summary>
        public uint                        monster_group_id;

        /// <summary>
        /// 強化ID
        /// </summary>
        public uint                        enhancement_id;

        /// <summary>
        /// 戦闘背景ID
        /// </summary>
        public uint                        bg_id;

        /// <summary>
        /// 戦闘BGM名
        /// </summary>
        public string                      bgm_id;

        /// <summary>
        /// 推奨戦力
        /// </summary>
        public uint                        recommend_power;
    }

    /// <summary>
    /// ブリーフィングの台詞
    /// </summary>
    [System.Serializable]
    public struct NpcWordsDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public uint id;

        /// <summary>
        /// エリア番号
        /// </summary>
        public uint area;

        /// <summary>
        /// 出現条件
        /// </summary>
        public uint timing;

        /// <summary>
        /// 台詞
        /// </summary>
        public string str;
    }

    
    /// <summary>
    /// プッシュ通知詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct PushMessageDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public uint   message_id ;
        
        /// <summary>
        /// 題名
        /// </summary>
        public string title ;

        /// <summary>
        /// メッセージ
        /// </summary>
        public string message ;
    }

    /// <summary>
    /// 雑談クイズキャラクター台詞
    /// </summary>
    [System.Serializable]
    public struct QuestChatCharaTalkDetail
    {
        /// <summary>
        /// キャラクターID
        /// </summary>
        public QmaEnums.CharaId chara_id;
        /// <summary>
        /// ID
        /// </summary>
        public uint talk_id;
        /// <summary>
        /// 台詞
        /// </summary>
        public string talk;
        /// <summary>
        /// 音声ファイル
        /// </summary>
        public string voice;
    }

    /// <summary>
    /// 雑談クイズ台詞
    /// </summary>
    [System.Serializable]
    public struct QuestChatTalkDetail
    {
        /// <summary>
        /// 台詞ID
        /// </summary>
        public uint talk_id;
        /// <summary>
        /// 台詞種別
        /// </summary>
        public uint type;
    }

    /// <summary>
    /// クエストシナリオテーブル
    /// </summary>
    [System.Serializable]
    public struct QuestScenarioDetail
    {
        /// <summary>
        /// ID
        /// </summary>
        public uint scenario_id ;

        /// <summary>
        /// 分類
        /// </summary>
        public QmaEnums.ScenarioType story_type;

        /// <summary>
        /// パート
        /// </summary>
        public uint part ;

        /// <summary>
        /// 章
        /// </summary>
        public uint chapter ;

        /// <summary>
        /// 番
        /// </summary>
        public uint number ;

        /// <summary>
        /// 題名
        /// </summary>
        public string title ;

        /// <summary>
        /// 内容
        /// </summary>
        public string script ;
    }

    /// <summary>
    /// シナリオアセット詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct ScenarioSceneAssetsDetail
    {
        /// <summary>
        /// アセット種別
        /// </summary>
        public QmaEnums.ScenarioAssetKind kind ;

        /// <summary>
        /// アセット名
        /// </summary>
        public string name ;

        /// <summary>
        /// prefab名
        /// </summary>
        public string asset ;
    }

    /// <summary>
    /// スキル詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct SkillDetail
    {
        /// <summary>
        /// スキルID
        /// </summary>
        public uint skill_id ;

        /// <summary>
        /// スキル名前
        /// </summary>
        public string name ;

        /// <summary>
        /// スキル説明文
        /// </summary>
        public string description ;

        /// <summary>
        /// スキルレベル
        /// </summary>
        public uint level ;

        /// <summary>
        /// スキル発動確率
        /// </summary>
        public uint prob ;

        /// <summary>
        /// スキルタイプ
        /// </summary>
        public QmaEnums.SkillType type ;

        /// <summary>
        /// スキル対象
        /// </summary>
        public QmaEnums.SkillTarget target ;

        /// <summary>
        /// 発動条件種類
        /// </summary>
        public QmaEnums.SkillConditionType condition_type ;

        /// <summary>
        /// 発動条件値
        /// </summary>
        public uint condition ;

        /// <summary>
        /// 発動範囲種類
        /// </summary>
        public QmaEnums.SkillRange range ;

        /// <summary>
        /// スキル効果１種類
        /// </summary>
        public QmaEnums.SkillEffectType effect_type1 ;

        /// <summary>
        /// スキル効果１値
        /// </summary>
        public int effect1 ;

        /// <summary>
        /// スキル効果２種類
        /// </summary>
        public QmaEnums.SkillEffectType effect_type2 ;

        /// <summary>
        /// スキル効果２値
        /// </summary>
        public int effect2 ;

        /// <summary>
        /// スキル効果３種類
        /// </summary>
        public QmaEnums.SkillEffectType effect_type3 ;

        /// <summary>
        /// スキル効果３値
        /// </summary>
        public int effect3 ;
        
        /// <summary>
        /// スキルアイコン(通常)名
        /// </summary>
        public string icon_name;

        /// <summary>
        /// スキルアイコン(別版)名
        /// </summary>
        public string rone_icon_name;
    }

    /// <summary>
    /// スキル効果詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct SkillEffectDetail
    {
        /// <summary>
        /// 条件種類
        /// </summary>
        public QmaEnums.SkillConditionType condition_type ;

        /// <summary>
        /// 効果種類
        /// </summary>
        public QmaEnums.SkillEffectType effect_type ;

       /// <summary>
        /// 重複を有効にする
        /// </summary>
        public QmaEnums.SkillGroupType enable_duplication ;
        
        /// <summary>
        /// カットイン表示を有効にする
        /// </summary>
        public bool enable_cutin ;
    }

    /// <summary>
    /// 必殺技詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct SpSkillDetail
    {
        /// <summary>
        /// 必殺技ID
        /// </summary>
        public uint   sp_skill_id ;
    
        /// <summary>
        /// スキルID
        /// </summary>
        public uint   skill_id;

        /// <summary>
        /// 必殺技効果ID
        /// </summary>
        public uint   sp_effect_id ;

        /// <summary>
        /// 必殺技名前
        /// </summary>
        public string sp_name ;

        /// <summary>
        /// ゲージ必要値
        /// </summary>
        public uint need_gauge_value ;

        /// <summary>
        /// 効果値Lv１
        /// </summary>
        public uint effect_value_lv1 ;
        
        /// <summary>
        /// 効果値Lv10
        /// </summary>
        public uint effect_value_lv10 ;
        
        /// <summary>
        /// 効果値Lv20
        /// </summary>
        public uint effect_value_lv20 ;
        
        /// <summary>
        /// 効果値Lv30
        /// </summary>
        public uint effect_value_lv30 ;
                
        /// <summary>
        /// 効果値Lv40
        /// </summary>
        public uint effect_value_lv40 ;
        
        /// <summary>
        /// 効果値Lv50
        /// </summary>
        public uint effect_value_lv50 ;
        
        /// <summary>
        /// 効果値Lv60
        /// </summary>
        public uint effect_value_lv60 ;
                
        /// <summary>
        /// 効果値Lv70
        /// </summary>
        public uint effect_value_lv70 ;
        
        /// <summary>
        /// 効果値Lv80
        /// </summary>
        public uint effect_value_lv80 ;
        
        /// <summary>
        /// 効果値Lv90
        /// </summary>
        public uint effect_value_lv90 ;
        
        /// <summary>
        /// 効果値Lv99
        /// </summary>
        public uint effect_value_lv99 ;
    }

    /// <summary>
    /// 必殺技効果詳細テーブル
    /// </summary>
    [System.Serializable]
    public struct SpSkillEffectDetail
    {
        /// <summary>
        /// 必殺技効果ID
        /// </summary>
        public uint   sp_effect_id;
        /// <summary>
        /// 再生順
        /// </summary>
        public uint   seq ;

        /// <summary>
        /// カメラタイプ
        /// </summary>
        public uint camera_type ;

        /// <summary>
        /// ステージprefab名
        /// </summary>
        public string stage_prefab ;

        /// <summary>
        /// ステージ演出アタッチメント
        /// </summary>
        public string stage_attach;

        /// <summary>
        /// UI演出prefab名
        /// </summary>
        public string ui_prefab;

        /// <summary>
        /// UI演出アタッチメント
        /// </summary>
        public string ui_attach;

        /// <summary>
        /// キャラ演出prefab名
        /// </summary>
        public string chara_prefab;        
    }    
}
