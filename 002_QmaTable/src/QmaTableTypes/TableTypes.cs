using System;
using UnityEngine;

namespace QmaTableTypes
{
	/// <summary>
	/// 勲章報酬管理テーブル
	/// </summary>
	[Serializable] public struct AchievementRewardDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 勲章報酬ID
		/// </summary>
		public uint reward_id;

		/// <summary>
		/// No
		/// </summary>
		public uint no;

		/// <summary>
		/// アイテムカテゴリ
		/// </summary>
		public QmaEnums.ItemCategory category_type;

		/// <summary>
		/// ⇒アイテムカテゴリがパンドラ・チップ・ソウルの場合
		///  パンドラ、チップ、ソウルのいずれかのID（0のアノニマスなし）
		/// </summary>
		public uint category_id;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイント・EPの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam1;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイント・EPの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam2;

		/// <summary>
		/// 個数
		/// </summary>
		public uint num;

		/// <summary>
		/// 抽選ID
		/// </summary>
		public uint rand_id;

		/// <summary>
		/// 出現確率
		/// </summary>
		public uint rand_prob;

		/// <summary>
		/// 報酬直送フラグ
		/// </summary>
		public uint is_direct;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Unity does not serialize DateTime, so the date is persisted as this ticks value. A zero
		/// value rebuilds as DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Copy the dates into the serialized tick fields. Any edit made only to the raw fields
			// would be overwritten here.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates from ticks. The result has DateTimeKind.Unspecified, and ticks
			// outside the DateTime range make the constructor throw.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// アバター管理テーブル
	/// </summary>
	[Serializable] public struct AvatarItemDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// アバターアイテムID
		/// </summary>
		public uint avatar_id;

		/// <summary>
		/// アバター名
		/// </summary>
		public string name;

		/// <summary>
		/// 対応アバターアイテムID
		/// </summary>
		public uint ac_avatar_id;

		/// <summary>
		/// アバー部位
		/// </summary>
		public QmaEnums.AvatarPos kind;

		/// <summary>
		/// 性別
		/// </summary>
		public QmaEnums.SexType sex;

		/// <summary>
		/// 公開日
		/// </summary>
		public DateTime release_ate;
		/// <summary>
		/// DateTime is not serialized by Unity. This long carries the release date as ticks, and 0
		/// rebuilds as DateTime.MinValue.
		/// </summary>
		[SerializeField]private long release_ate_raw;

		/// <summary>
		/// アイコン名
		/// </summary>
		public string icon_name;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Keep the raw ticks in step with release_ate before Unity writes the asset.
			this.release_ate_raw = this.release_ate.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// The rebuilt date has Kind Unspecified, so any time-zone meaning is up to the reader.
			// Negative or oversized ticks throw.
			this.release_ate = new DateTime(this.release_ate_raw);
		}
	}

	/// <summary>
	/// キャラクター管理テーブル
	/// </summary>
	[Serializable] public struct CharacterDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// キャラクターID
		/// </summary>
		public QmaEnums.CharaId chara_id;

		/// <summary>
		/// 性別
		/// </summary>
		public QmaEnums.SexType sex;

		/// <summary>
		/// 名前
		/// </summary>
		public string name;

		/// <summary>
		/// 誕生日 マンス
		/// </summary>
		public uint birth_month;

		/// <summary>
		/// 誕生日 デイ
		/// </summary>
		public uint birth_day;

		/// <summary>
		/// HP 最小値
		/// </summary>
		public uint min_hp;

		/// <summary>
		/// 最大値
		/// </summary>
		public uint max_hp;

		/// <summary>
		/// 戦闘力 最小値
		/// </summary>
		public uint min_atk;

		/// <summary>
		/// 最大値
		/// </summary>
		public uint max_atk;

		/// <summary>
		/// 防御力 最小値
		/// </summary>
		public uint min_def;

		/// <summary>
		/// 最大値
		/// </summary>
		public uint max_def;

		/// <summary>
		/// 技
		/// </summary>
		public uint min_tec;

		/// <summary>
		/// 最大値
		/// </summary>
		public uint max_tec;

		/// <summary>
		/// 精神
		/// </summary>
		public uint min_mnd;

		/// <summary>
		/// 最大値
		/// </summary>
		public uint max_mnd;

		/// <summary>
		/// 指定装備（最初、武器は必ずこれをセット。この装備には、指定装備ではないとセットできない）
		/// </summary>
		public QmaEnums.EquipType equip_category1;

		/// <summary>
		/// 指定装備
		/// </summary>
		public QmaEnums.EquipType equip_category2;

		/// <summary>
		/// スペシャルトーク
		/// </summary>
		public string special_talk;

		/// <summary>
		/// 解説
		/// </summary>
		public string description;

		/// <summary>
		/// 並び順
		/// </summary>
		public uint sort_id;

		/// <summary>
		/// 特徴
		/// </summary>
		public QmaEnums.CharaFeature feature_id;

		/// <summary>
		/// キャラ特性スキルID
		/// </summary>
		public uint feature_skill_id;

		/// <summary>
		/// 初見獲得
		/// </summary>
		public uint first_set;

		/// <summary>
		/// 初見獲得キャラの所持率が低い場合にセットする装備
		/// </summary>
		public uint auto_equip_type;

		/// <summary>
		/// デフォルト装備 武器ID
		/// </summary>
		public uint default_weapon_id;

		/// <summary>
		/// アバターID
		/// </summary>
		public uint default_avatar_id;

		/// <summary>
		/// SP専用武器ID
		/// </summary>
		public uint default_sp_skill_id;

		/// <summary>
		/// 開始日
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Persisted form of start_date. A row with no value deserializes to DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// キャラ音声ファイル名（キャラID+台詞ID）
		/// </summary>
		public string chara_voice;

		/// <summary>
		/// プロフィール
		/// </summary>
		public string profile;

		/// <summary>
		/// 取得コメント
		/// </summary>
		public string get_message;

		/// <summary>
		/// 取得時音声
		/// </summary>
		public string get_voice;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Both dates are written as ticks, so only values down to tick precision round-trip.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild both dates after load. An out-of-range tick value throws during asset load
			// instead of producing a bad date.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// キャラシナリオ管理テーブル
	/// </summary>
	[Serializable] public struct CharacterScenarioDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// シナリオID
		/// </summary>
		public uint scenario_id;

		/// <summary>
		/// キャラクターID
		/// </summary>
		public uint chara_id;

		/// <summary>
		/// シナリオタイプ
		/// </summary>
		public uint type;

		/// <summary>
		/// シナリオタイトル
		/// </summary>
		public string title;

		/// <summary>
		/// シナリオスクリプト
		/// </summary>
		public string script;

		/// <summary>
		/// 解放条件（テキスト保持）
		/// </summary>
		public uint condition;

		/// <summary>
		/// 公開日
		/// </summary>
		public DateTime open_date;
		/// <summary>
		/// Ticks backing open_date. A missing value means DateTime.MinValue after load.
		/// </summary>
		[SerializeField]private long open_date_raw;

		/// <summary>
		/// 終了日
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// The public dates are the source of truth on save. The raw fields are overwritten
			// every time.
			this.open_date_raw = this.open_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuilt dates carry Kind Unspecified. Compare them against times of the same kind.
			this.open_date = new DateTime(this.open_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// キャラクター音声管理テーブル
	/// </summary>
	[Serializable] public struct CharaVoiceDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// キャラ音声ID
		/// </summary>
		public uint chara_voice_id;

		/// <summary>
		/// ラベル
		/// </summary>
		public string label;

		/// <summary>
		/// 開始日
		/// </summary>
		public DateTime open_date;
		/// <summary>
		/// Ticks backing open_date, because Unity cannot store DateTime directly.
		/// </summary>
		[SerializeField]private long open_date_raw;

		/// <summary>
		/// 終了日
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Sync the tick fields from the dates before Unity serializes this struct.
			this.open_date_raw = this.open_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Restore the dates from ticks. Ticks outside the DateTime range throw an
			// ArgumentOutOfRangeException.
			this.open_date = new DateTime(this.open_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// ダンジョンフロア管理テーブル
	/// </summary>
	[Serializable] public struct DungeonFloorDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ダンジョンID
		/// </summary>
		public uint dungeon_id;

		/// <summary>
		/// クエストID
		/// </summary>
		public uint quest_id;

		/// <summary>
		/// 普通・修羅
		/// </summary>
		public QmaEnums.DungeonDifficulty difficulty;

		/// <summary>
		/// ダンジョン階層
		/// </summary>
		public uint hierarchy;

		/// <summary>
		/// クリア済とする対象クエスト
		/// </summary>
		public uint clear_quest_id;

		/// <summary>
		/// クリア済とする対象難易度
		/// </summary>
		public QmaEnums.DungeonDifficulty clear_difficulty;

		/// <summary>
		/// 曜日
		/// </summary>
		public QmaEnums.WeekDay week_day;

		/// <summary>
		/// ダンジョン名
		/// </summary>
		public string name;

		/// <summary>
		/// 必要アイテム種類
		/// </summary>
		public uint need_item_type;

		/// <summary>
		/// 消費AP
		/// </summary>
		public uint need_ap;

		/// <summary>
		/// 武器スロット付与率
		/// </summary>
		public uint weapon_slot_prob_id;

		/// <summary>
		/// 武器スキル付与率
		/// </summary>
		public uint weapon_skill_prob_id;

		/// <summary>
		/// ボス戦用武器スロット付与率（未使用）
		/// </summary>
		public uint boss_weapon_slot_prob_id;

		/// <summary>
		/// ボス戦用武器スキル付与率（未使用）
		/// </summary>
		public uint boss_weapon_skill_prob_id;

		/// <summary>
		/// 初回クリア報酬ダンジョンリワードID
		/// </summary>
		public uint first_clear_reward_id;

		/// <summary>
		/// 報酬ダンジョンリワードID
		/// </summary>
		public uint clear_reward_id;

		/// <summary>
		/// 有効部屋数
		/// </summary>
		public uint room_num;

		/// <summary>
		/// 推奨戦闘力
		/// </summary>
		public uint recommended_forces;

		/// <summary>
		/// 最小パンドラ値
		/// </summary>
		public uint min_magica;

		/// <summary>
		/// 最小ギフト数
		/// </summary>
		public uint min_reward;

		/// <summary>
		/// ジャンル（0オープンのみ使用）
		/// </summary>
		public QmaEnums.QuizGenre genre;

		/// <summary>
		/// 弱点属性
		/// </summary>
		public QmaEnums.Emblem weak_attack_type;

		/// <summary>
		/// 問題の難易度（0オープンのみ使用）
		/// </summary>
		public uint quiz_difficulty;

		/// <summary>
		/// アイコン
		/// </summary>
		public string icon;

		/// <summary>
		/// 開始日
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// The serialized long for start_date. A value of 0 becomes DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Write both dates as ticks. Kind is not stored, so it is lost on save.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates after load. Each field is independent, and nothing checks that
			// start precedes end.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// ダンジョン報酬管理テーブル
	/// </summary>
	[Serializable] public struct DungeonRewardDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ダンジョンリワードID
		/// </summary>
		public uint reward_id;

		/// <summary>
		/// No
		/// </summary>
		public uint no;

		/// <summary>
		/// アイテムカテゴリ
		/// </summary>
		public QmaEnums.ItemCategory category_type;

		/// <summary>
		/// ⇒アイテムカテゴリがパンドラ・チップ・ソウルの場合
		///  パンドラ、チップ、ソウルのいずれかのID（0のアノニマスあり）
		/// </summary>
		public uint category_id;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイントの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam1;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイントの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam2;

		/// <summary>
		/// 個数
		/// </summary>
		public uint num;

		/// <summary>
		/// 抽選ID
		/// </summary>
		public uint rand_id;

		/// <summary>
		/// 出現確率
		/// </summary>
		public uint rand_prob;

		/// <summary>
		/// 報酬直送フラグ
		/// </summary>
		public bool is_direct;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks form of start_date, the only part of the date Unity persists.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Overwrite the raw ticks from the public dates on every save.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuilt dates are Kind Unspecified. Invalid tick values throw when the asset loads.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// イベント一覧管理テーブル
	/// </summary>
	[Serializable] public struct EvEventListDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// イベントID
		/// </summary>
		public uint event_id;

		/// <summary>
		/// 種別
		/// </summary>
		public uint type;

		/// <summary>
		/// クラス名
		/// </summary>
		public string class_name;

		/// <summary>
		/// バージョン
		/// </summary>
		public uint version;

		/// <summary>
		/// 開始日
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks backing start_date. Like the other two dates in this struct, 0 means
		/// DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 2.5倍期間（報酬本数2.5倍）
		/// </summary>
		public DateTime boost_date;
		/// <summary>
		/// Ticks backing boost_date. Each of the three dates is stored separately, with no ordering
		/// check.
		/// </summary>
		[SerializeField]private long boost_date_raw;

		/// <summary>
		/// 終了日
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// All three dates must be copied here, or the unsaved ones would keep stale tick
			// values in the asset.
			this.start_date_raw = this.start_date.Ticks;
			this.boost_date_raw = this.boost_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Restore all three dates. Missing any one here would leave it at default(DateTime)
			// after load.
			this.start_date = new DateTime(this.start_date_raw);
			this.boost_date = new DateTime(this.boost_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// 装備アルバム報酬管理テーブル
	/// </summary>
	[Serializable] public struct FragmentsAlbumRewardDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 装備アルバムID
		/// </summary>
		public uint fragments_id;

		/// <summary>
		/// 装備アルバムレベル
		/// </summary>
		public uint level;

		/// <summary>
		/// No
		/// </summary>
		public uint no;

		/// <summary>
		/// アイテムカテゴリ
		/// </summary>
		public QmaEnums.ItemCategory category_type;

		/// <summary>
		/// ⇒アイテムカテゴリがボーナス値の場合
		///  BONUS_STATUS_PARAMを使用
		/// </summary>
		public QmaEnums.BonusStatusParam category_id;

		/// <summary>
		/// ⇒アイテムカテゴリがカードの場合
		///  基本ステータス（装備アルバムIDと同じ）
		/// </summary>
		public uint exparam1;

		/// <summary>
		/// ⇒アイテムカテゴリがカードの場合
		///  基本ステータス（装備アルバムレベルと同じ）
		/// </summary>
		public uint exparam2;

		/// <summary>
		/// 値
		/// </summary>
		public uint num;

		/// <summary>
		/// 抽選ID（カードの表示順）
		/// </summary>
		public uint rand_id;

		/// <summary>
		/// 表示フラグ
		/// </summary>
		public uint rand_prob;

		/// <summary>
		/// 0:抽選登録　1:直送　  ※直送は無し
		/// </summary>
		public uint is_direct;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Serialized ticks for start_date. A value of 0 becomes DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Sync the raw ticks from the dates before the asset is written.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates from ticks with Kind Unspecified. Out-of-range values throw.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// 装備アルバムマスタ
	/// </summary>
	[Serializable] public struct FragmentsDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 装備アルバムID
		/// </summary>
		public uint fragments_id;

		/// <summary>
		/// アルバムID
		/// </summary>
		public uint album_id;

		/// <summary>
		/// 名称
		/// </summary>
		public string name;

		/// <summary>
		/// レアリティ
		/// </summary>
		public QmaEnums.Rarity rarity;

		/// <summary>
		/// レベルボーナスID
		/// </summary>
		public uint lv_bonus_id;

		/// <summary>
		/// 最小戦闘力
		/// </summary>
		public uint min_atk;

		/// <summary>
		/// 最大戦闘力
		/// </summary>
		public uint max_atk;

		/// <summary>
		/// 最小防御力
		/// </summary>
		public uint min_def;

		/// <summary>
		/// 最大防御力
		/// </summary>
		public uint max_def;

		/// <summary>
		/// 付与スキルID
		/// </summary>
		public uint skill_id;

		/// <summary>
		/// シナリオID
		/// </summary>
		public uint scenario_id;

		/// <summary>
		/// エンブレム種別
		/// </summary>
		public QmaEnums.Emblem emblem;

		/// <summary>
		/// 対象キャラID（0なら全員可、複数ある場合はスペース区切り）
		/// </summary>
		public string chara_id;

		/// <summary>
		/// 発行日
		/// </summary>
		public DateTime release_date;
		/// <summary>
		/// The only persisted form of release_date. 0 restores as DateTime.MinValue.
		/// </summary>
		[SerializeField]private long release_date_raw;

		/// <summary>
		/// プレハブ名
		/// </summary>
		public string prefab_name;

		/// <summary>
		/// イラスト作者
		/// </summary>
		public string illustrator_name;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Single date in this struct. Copy it to ticks before Unity serializes.
			this.release_date_raw = this.release_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild release_date. Invalid tick counts throw at load time.
			this.release_date = new DateTime(this.release_date_raw);
		}
	}

	/// <summary>
	/// ログインボーナス管理テーブル
	/// </summary>
	[Serializable] public struct LoginBonusDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ログインボーナスID
		/// </summary>
		public uint bonus_id;

		/// <summary>
		/// タイトル
		/// </summary>
		public string title;

		/// <summary>
		/// 種別
		/// </summary>
		public uint type;

		/// <summary>
		/// 日数
		/// </summary>
		public uint step;

		/// <summary>
		/// 報酬アイテムID
		/// </summary>
		public uint reward_id;

		/// <summary>
		/// 開始日
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks backing start_date. Unset rows load as DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// The public dates win on save. The raw fields are rewritten from them.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Restore the dates with Kind Unspecified. Nothing checks their order here.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// ログインボーナス報酬管理テーブル
	/// </summary>
	[Serializable] public struct LoginBonusRewardDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ログインボーナス報酬ID
		/// </summary>
		public uint reward_id;

		/// <summary>
		/// 連続日数
		/// </summary>
		public uint step;

		/// <summary>
		/// インデックス
		/// </summary>
		public uint no;

		/// <summary>
		/// アイテムのカテゴリ（パンドラ・キャンディー・ジェム・イベントチケット・ソウル・チップ・アバター・ギフト・装備アルバムかけら・アシストカード）
		/// </summary>
		public QmaEnums.ItemCategory category_type;

		/// <summary>
		/// カテゴリに対応したIDを指定
		/// </summary>
		public uint category_id;

		/// <summary>
		/// 固有
		/// </summary>
		public uint exparam1;

		/// <summary>
		/// 固有
		/// </summary>
		public uint exparam2;

		/// <summary>
		/// 個数
		/// </summary>
		public uint num;

		/// <summary>
		/// 抽選ID
		/// </summary>
		public uint rand_id;

		/// <summary>
		/// 出現確率
		/// </summary>
		public uint rand_prob;

		/// <summary>
		/// 報酬直送フラグ
		/// </summary>
		public uint is_direct;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks backing start_date, used because Unity cannot serialize DateTime.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Copy both dates into the tick fields before writing.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates. Ticks beyond the DateTime range make loading throw.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// 課金アピール管理テーブル
	/// </summary>
	[Serializable] public struct PurchasesAppealDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 課金アピールID
		/// </summary>
		public uint purchase_appeal_id;

		/// <summary>
		/// 商品ID
		/// </summary>
		public uint purchase_id;

		/// <summary>
		/// 出現開始日時
		/// </summary>
		public DateTime start_time;
		/// <summary>
		/// Ticks backing start_time. This struct uses the *_time names, and each raw field must
		/// match its own date.
		/// </summary>
		[SerializeField]private long start_time_raw;

		/// <summary>
		/// 出現終了日時
		/// </summary>
		public DateTime end_time;
		[SerializeField]private long end_time_raw;

		/// <summary>
		/// メッセージ
		/// </summary>
		public string message;

		/// <summary>
		/// インゲーム用イメージファイル名
		/// </summary>
		public string image_name;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Keep the raw ticks in step with start_time and end_time before save.
			this.start_time_raw = this.start_time.Ticks;
			this.end_time_raw = this.end_time.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Restore the times with Kind Unspecified. A 0 raw value yields DateTime.MinValue.
			this.start_time = new DateTime(this.start_time_raw);
			this.end_time = new DateTime(this.end_time_raw);
		}
	}

	/// <summary>
	/// 課金管理テーブル
	/// </summary>
	[Serializable] public struct PurchasesDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 商品ID
		/// </summary>
		public uint purchase_id;

		/// <summary>
		/// プラットフォーム（ios or android）
		/// </summary>
		public string platform;

		/// <summary>
		/// iOs、Android共通の課金ID
		/// </summary>
		public string product_id;

		/// <summary>
		/// 購入時の現地額
		/// </summary>
		public decimal price;

		/// <summary>
		/// 購入時の現地通貨単位
		/// </summary>
		public string currency;

		/// <summary>
		/// 商品名
		/// </summary>
		public string name;

		/// <summary>
		/// 説明文
		/// </summary>
		public string description;

		/// <summary>
		/// 追加枚数表示文
		/// </summary>
		public string annotation;

		/// <summary>
		/// サムネイルファイル名
		/// </summary>
		public string thumbnail;

		/// <summary>
		/// リスト表示優先順
		/// </summary>
		public uint priority;

		/// <summary>
		/// 商品タイプ
		/// </summary>
		public QmaEnums.Billing kind;

		/// <summary>
		/// 購入回数制限
		/// </summary>
		public uint limit_num;

		/// <summary>
		/// 追加パンドラ枚数
		/// </summary>
		public uint vm_amounts;

		/// <summary>
		/// フリーパンドラ枚数
		/// </summary>
		public uint vm_amounts_free;

		/// <summary>
		/// 購入開始日時
		/// </summary>
		public DateTime start_time;
		/// <summary>
		/// Ticks backing the purchase start time. Unset means DateTime.MinValue after load.
		/// </summary>
		[SerializeField]private long start_time_raw;

		/// <summary>
		/// 購入終了日時
		/// </summary>
		public DateTime end_time;
		[SerializeField]private long end_time_raw;

		/// <summary>
		/// 購入制限期限
		/// </summary>
		public uint user_term_hours;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Write both purchase times as ticks. Kind is dropped.
			this.start_time_raw = this.start_time.Ticks;
			this.end_time_raw = this.end_time.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the purchase window. Out-of-range ticks throw during deserialization.
			this.start_time = new DateTime(this.start_time_raw);
			this.end_time = new DateTime(this.end_time_raw);
		}
	}

	/// <summary>
	/// シナリオ報酬管理テーブル
	/// </summary>
	[Serializable] public struct ScenarioRewardDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// シナリオID
		/// </summary>
		public uint scenario_id;

		/// <summary>
		/// No
		/// </summary>
		public uint no;

		/// <summary>
		/// アイテムカテゴリ
		/// </summary>
		public uint category_type;

		/// <summary>
		/// ⇒アイテムカテゴリがパンドラ・チップ・ソウルの場合
		///  パンドラ、チップ、ソウルのいずれかのID（0のアノニマスあり）
		/// </summary>
		public uint category_id;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイントの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam1;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイントの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam2;

		/// <summary>
		/// 個数
		/// </summary>
		public uint num;

		/// <summary>
		/// 抽選ID
		/// </summary>
		public uint rand_id;

		/// <summary>
		/// 出現確率
		/// </summary>
		public uint rand_prob;

		/// <summary>
		/// 報酬直送フラグ
		/// </summary>
		public uint is_direct;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks form of start_date. 0 loads as DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Sync the tick fields from the dates before Unity serializes.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates with Kind Unspecified after load.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// 特別ミッション報酬管理テーブル
	/// </summary>
	[Serializable] public struct SpecialMissionRewardDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 報酬ID
		/// </summary>
		public uint reward_id;

		/// <summary>
		/// No
		/// </summary>
		public uint no;

		/// <summary>
		/// アイテムカテゴリ
		/// </summary>
		public QmaEnums.ItemCategory category_type;

		/// <summary>
		/// ⇒アイテムカテゴリがパンドラ・チップ・ソウルの場合
		///  パンドラ、チップ、ソウルのいずれかのID（0のアノニマスあり）
		/// </summary>
		public uint category_id;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイントの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam1;

		/// <summary>
		/// ⇒アイテムカテゴリがチームポイントの場合
		///  可変パラメータ
		/// </summary>
		public uint exparam2;

		/// <summary>
		/// 個数
		/// </summary>
		public uint num;

		/// <summary>
		/// 抽選ID
		/// </summary>
		public uint rand_id;

		/// <summary>
		/// 出現確率
		/// </summary>
		public uint rand_prob;

		/// <summary>
		/// 報酬直送フラグ
		/// </summary>
		public uint is_direct;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Persisted ticks for start_date. An unset value becomes DateTime.MinValue.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// The public dates overwrite the raw ticks on every save.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Restore the dates. Invalid ticks throw an ArgumentOutOfRangeException.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// 特別ミッション管理テーブル
	/// </summary>
	[Serializable] public struct SpecialMissionScheduleDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ミッションスケジュールID
		/// </summary>
		public uint schedule_id;

		/// <summary>
		/// ミッションID
		/// </summary>
		public uint mission_id;

		/// <summary>
		/// 期間
		/// </summary>
		public uint period;

		/// <summary>
		/// 必要達成数
		/// </summary>
		public uint need_num;

		/// <summary>
		/// 報酬ID
		/// </summary>
		public uint reward_id;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks backing start_date, the form Unity actually stores.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Copy both dates into their tick fields before serialization.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates. Nothing here checks that start_date precedes end_date.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

	/// <summary>
	/// ワールド・ダンジョン
	/// </summary>
	[Serializable] public struct WorldDungeonDetail : ISerializationCallbackReceiver
	{
		/// <summary>
		/// ワールドID
		/// </summary>
		public uint world_id;

		/// <summary>
		/// ダンジョンID
		/// </summary>
		public uint dungeon_id;

		/// <summary>
		/// クリア済指定クエストID
		/// </summary>
		public uint clear_quest_id;

		/// <summary>
		/// 名称
		/// </summary>
		public string name;

		/// <summary>
		/// 説明文
		/// </summary>
		public string description;

		/// <summary>
		/// アイコン
		/// </summary>
		public string icon;

		/// <summary>
		/// 開始日時
		/// </summary>
		public DateTime start_date;
		/// <summary>
		/// Ticks backing start_date. Rows without a value load as DateTime.MinValue, including the
		/// default struct returned on a failed lookup.
		/// </summary>
		[SerializeField]private long start_date_raw;

		/// <summary>
		/// 終了日時
		/// </summary>
		public DateTime end_date;
		[SerializeField]private long end_date_raw;

		/// <summary>
		/// シリアライズする前に実行
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Keep the raw ticks current. WorldDungeonAccessor returns copies of this struct, so
			// changes made by callers never reach the asset.
			this.start_date_raw = this.start_date.Ticks;
			this.end_date_raw = this.end_date.Ticks;
		}

		/// <summary>
		/// ファイルから展開した直後に実行
		/// </summary>
		public void OnAfterDeserialize()
		{
			// Rebuild the dates with Kind Unspecified. Out-of-range ticks throw while the table
			// loads.
			this.start_date = new DateTime(this.start_date_raw);
			this.end_date = new DateTime(this.end_date_raw);
		}
	}

}
