/*
 * Displays one fragment item as a thumbnail and sets its look and touch behaviour. SetFromInstance
 * takes the player's instance data and fills in the level, price, lock, experience and first skill
 * name. It then passes the master record to SetFromDetail. SetFromDetail sets the name, rarity and
 * emblem, then starts a coroutine that loads a deferred asset bundle when the chosen illustration
 * size needs one, and only afterwards builds the illustration. Setting buttonState looks up a
 * per-state row for touch mode, collision and visibility preset, then UpdateButtonState hides
 * every child element and re-shows only the ones that state uses, adding alerts that can block
 * selection. A long press raises m_onLongTap with this thumbnail.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

namespace Thumbnail
{
	/// <summary>
	/// かけら用サムネイル.
	/// </summary>
	public class FragmentsThumbnail : ThumbnailBase
	{
		/// <summary>
		/// ボタン挙動定義.
		/// </summary>
		public enum ButtonState
		{
			/// <summary>
			/// The numeric value of each member is used as an index into the row table in
			/// SetButtonState, so member order must match row order there; a member added without a
			/// row makes the lengths differ and SetButtonState stops before applying anything.
			/// </summary>
			Empty = 0,  // ゲストスロット空(ステータスブースト用ボタン用)

			EquipSlot,	// スロット用（パーティカストとか）
			LockedSlot,	// ロック中スロット(パーティカスト用)
			View,		// 表示のみ
			EquipSelect, // 装備付ける先変更

			CombineBase,	// 合成情報基礎
			CombineSozai,	// 合成素材


			WeaponCombineSozai,	// 武器合成素材

			Sell,	// 売却

			Get,	// ガチャの獲得発表用
			BattleResult,	// バトルリザルト用
			WisemanTrial,	// 賢者の試練専用
            Battle,         // ライバイ戦闘時表示のみ

            Detail,         // かけら一覧、入手経路から情報を見るボタン

			LimitBreakSozai, // キャラ限界突破素材
		}

		/// <summary>
		/// ロング・タップされた際のイベント引数.
		/// </summary>
		public class OnFragmentsSelectEvent : UnityEvent<FragmentsThumbnail> { }

		//===============================
		// シリアライズ フィールドメンバ.
		//===============================
		[SerializeField]
		[Header("ゲームオブジェクト")]

		private ElementExpLv m_lvGauge = null;

		/// <summary>
		/// These references are dereferenced without null checks in InitializeElements and
		/// UpdateButtonState. Reset fills all of them except m_skillName, which must be assigned in
		/// the inspector.
		/// </summary>
		[SerializeField]
		private ElementFrameFragments m_frame;

		[SerializeField]
		private ElementRarityIcon m_rarityIcon;

		[SerializeField]
		private ElementEquip m_equip;

		[SerializeField]
		private ElementCustomLevel m_customLevel;

		[SerializeField]
		private ElementPrice m_price;

		[SerializeField]
		private ElementAttributeIcon m_attribute;

		[SerializeField]
		private ElementText m_skillName;

		//===============================
		// プライベート フィールドメンバ.
		//===============================

		/// <summary>
		/// 使用するイラストサイズ
		/// </summary>
		private ElementIllust.FragmentsIllustSize m_illustSize = ElementIllust.FragmentsIllustSize.ThumbnailS;

		/// <summary>
		/// かけら情報.
		/// </summary>
		private QmaFragmentsData m_instanceData = new QmaFragmentsData();

		/// <summary>
		/// かけら情報の差分情報.
		/// </summary>
		private QmaFragmentsData m_instanceDataDiff = null;

		/// <summary>
		/// かけらのマスタ情報.
		/// </summary>
		private QmaTableTypes.FragmentsDetail m_detailData = default(QmaTableTypes.FragmentsDetail);

		/// <summary>
		/// 必要な枠情報.
		/// </summary>
		private QmaEnums.Rarity m_rarity;

		/// <summary>
		/// ボタンの挙動を定義.
		/// </summary>
		private ButtonState m_buttonState = ButtonState.View;

		/// <summary>
		/// かけらの情報表示タイプ.
		/// </summary>
		private FragmentsInfoType m_infoType;

		/// <summary>
		/// ロング・タップされた際に発火させるイベント.
		/// </summary>
		private OnFragmentsSelectEvent m_onLongTap = new OnFragmentsSelectEvent();

		/// <summary>
		/// 輝きパーティクルを使用する
		/// </summary>
		private bool m_bUseLuminous = true;

		/// <summary>
		/// 遅延読み込みアセットのセットアップ.
		/// </summary>
		private AbDeferredSetup m_abDeferrdSetup = null;

		/// <summary>
		/// 最後に読んだAbName.
		/// </summary>
		private string m_loadedAbName = null;

		/// <summary>
		/// 輝きパーティクルを使用するか
		/// </summary>
		public bool UseLuminous { get { return m_bUseLuminous; } set { m_bUseLuminous = value; } }

		/// <summary>
		/// かけら情報取得用プロパティ.
		/// </summary>
		public QmaFragmentsData instanceData
		{
			get { return m_instanceData; }
		}

		/// <summary>
		/// かけらマスタ情報取得用プロパティ.
		/// </summary>
		public QmaTableTypes.FragmentsDetail detailData { get { return m_detailData; } }

		/// <summary>
		/// かけらID取得用プロパティ
		/// </summary>
		public uint fragmentsId
		{
			// Reads the master record rather than the instance, so this is 0 until SetFromDetail
			// receives a record with an id.
			get { return m_detailData.fragments_id; }
		}

		/// <summary>
		/// かけらレベル取得用プロパティ.
		/// </summary>
		public int lv
		{
			get { return m_instanceData.Level; }
		}

		/// <summary>
		/// HP取得用プロパティ.
		/// </summary>
		public uint hp { get { return ResponseCacheUtil.GetFragmentsFullStatus(m_instanceData.SerialId, ResponseCacheUtil.Status.Hp); } }

		/// <summary>
		/// 攻撃力取得用プロパティ.
		/// </summary>
		public uint atk { get { return ResponseCacheUtil.GetFragmentsFullStatus(m_instanceData.SerialId, ResponseCacheUtil.Status.Atk); } }

		/// <summary>
		/// 防御力取得用プロパティ.
		/// </summary>
		public uint def { get { return ResponseCacheUtil.GetFragmentsFullStatus(m_instanceData.SerialId, ResponseCacheUtil.Status.Def); } }

		/// <summary>
		/// 技試力取得用プロパティ.
		/// </summary>
		public uint tec { get { return ResponseCacheUtil.GetFragmentsFullStatus(m_instanceData.SerialId, ResponseCacheUtil.Status.Tec); } }

		/// <summary>
		/// 精神力取得用プロパティ.
		/// </summary>
		public uint mnd { get { return ResponseCacheUtil.GetFragmentsFullStatus(m_instanceData.SerialId, ResponseCacheUtil.Status.Mnd); } }

		/// <summary>
		/// レアリティ取得用プロパティ.
		/// </summary>
		public int rank { get { return m_instanceData.Rank; } }

		/// <summary>
		/// 経験値操作用
		/// </summary>
		public uint exp { set { m_lvGauge.exp = value; } }
		/// <summary>
		/// Both setters write straight through to the level gauge. SetFromInstance also assigns exp
		/// from the instance data.
		/// </summary>
		public uint addExp { set { m_lvGauge.addExp = value; } }

		/// <summary>
		/// 枠情報のレアリティ.
		/// </summary>
		public QmaEnums.Rarity rarity
		{
			get { return m_rarity; }
			// Goes through SetRarity so the frame and rarity icon change together with the stored
			// value.
			set { SetRarity(value); }
		}

		/// <summary>
		/// ボタンの挙動を定義.
		/// </summary>
		public ButtonState buttonState
		{
			get { return m_buttonState; }
			// Assigning does more than store the value: it reapplies the table row, collision,
			// visibility and alerts for the new state.
			set { SetButtonState(value); }
		}

		/// <summary>
		/// 情報表示タイプ取得用プロパティ.
		/// </summary>
		public FragmentsInfoType infoType
		{
			get { return m_infoType; }
			// SetInfoType has an empty body, so assigning here leaves m_infoType unchanged.
			set { SetInfoType(value); }
		}

        /// <summary>
        /// かけら情報のGetTime取得用プロパティ.
        /// </summary>
		public System.DateTime getTime
		{
			get { return m_instanceData.GetTime; }
		}

		/// <summary>
		/// 装備されているキャラクターIDの取得用プロパティ.
		/// </summary>
		public QmaEnums.CharaId equipCharaId { get { return m_equip.equipCharaId; } }

		/// <summary>
		/// 装備状態の取得用プロパティ.
		/// </summary>
		public ElementEquip.EquipState equipState { get { return m_equip.equipState; } }

		/// <summary>
		/// 装備パーツの取得用プロパティ.
		/// </summary>
		public ElementEquip elementEquip { get { return m_equip; } }

		/// <summary>
		/// カスタムレベル取得用プロパティ.
		/// </summary>
		public ElementCustomLevel CustomLevel { get { return m_customLevel; } }

		/// <summary>
		/// 経験値レベル表示プロパティ.
		/// </summary>
		public ElementExpLv LvGauge { get { return m_lvGauge; } }

		/// <summary>
		/// サムネイルの種類を取得する.
		/// </summary>
		public override ThumbnailBase.Kind kind { get { return Kind.Fragments; } }

		/// <summary>
		/// SerialIdを取得する
		/// </summary>
		public override ulong serialId { get { return m_instanceData.SerialId; } }

		/// <summary>
		/// ItemIdを取得する
		/// </summary>
		public override uint itemId { get { return m_detailData.fragments_id; } }

		//===============================
		// メソッド.
		//===============================

		/// <summary>
		/// Awake()は参照解決や自身の初期設定.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public override void Initialize()
		{
			// Base state is reset first; then the data is replaced with empty objects so that
			// SerialId reads 0, which ReloadDataFromCurrentId and UpdateButtonState treat as no
			// instance.
			base.Initialize();

			m_instanceData = new QmaFragmentsData();
			m_instanceDataDiff = null;
			m_detailData = new QmaTableTypes.FragmentsDetail();

			// Only the illustration size is put back to its default here; m_bUseLuminous,
			// m_buttonState and the deferred setup keep their values.
			m_illustSize = ElementIllust.FragmentsIllustSize.ThumbnailS;
		}

		/// <summary>
		/// エレメントの初期化.
		/// </summary>
		public override void InitializeElements()
		{
			base.InitializeElements();

			// Every element reference must already be set, because each is initialized without a
			// null check.
			m_frame.Initialize();
			m_rarityIcon.Initialize();
			m_equip.Initialize();
			m_customLevel.Initialize();
			m_price.Initialize();
			// The gauge is set up as a card-thumbnail gauge using the common experience kind.
			m_lvGauge.Initialize(ElementExpLv.GaugeType.CardThumb, QMAGaugeExp.ExpKind.Common);
			m_attribute.Initialize();
			m_skillName.Initialize();
		}

		/// <summary>
		/// リセット.
		/// </summary>
		private new void Reset()
		{
			// 自身のコンポーネント解決
			base.Reset();

			// 子要素のコンポーネント解決
			m_lvGauge = GetComponentInChildren<ElementExpLv>(true);
			// Passing true makes the search include inactive children, so elements hidden in the
			// prefab are still found.
			m_frame = GetComponentInChildren<ElementFrameFragments>(true);
			m_rarityIcon = GetComponentInChildren<ElementRarityIcon>(true);
			m_equip = GetComponentInChildren<ElementEquip>(true);
			m_customLevel = GetComponentInChildren<ElementCustomLevel>(true);
			m_price = GetComponentInChildren<ElementPrice>(true);
			m_attribute = GetComponentInChildren<ElementAttributeIcon>(true);
		}

		/// <summary>
		/// イラスト使用するサイズの設定
		/// </summary>
		public void SetIllustSize(ElementIllust.FragmentsIllustSize _illustSize)
		{
			// Only stores the size; it takes effect on the next SetFromDetail call and does not
			// rebuild the illustration shown now.
			m_illustSize = _illustSize;
		}

		/// <summary>
		/// サムネイルの情報を、マスタ情報格納クラスを使って設定する.
		/// </summary>
		/// <param name="_data">かけら情報.</param>
		public void SetFromInstance(QmaFragmentsData _data)
		{
			m_instanceData = _data;
			// The custom level element shows the rank, not the level; the int is cast to uint
			// before display.
			m_customLevel.level = (uint)_data.Rank;
			m_price.price = _data.SellPrice;

			// Copies the lock flag onto the base thumbnail state.
			isLock = _data.Locked;

			// The exp setter forwards this value to the level gauge.
			exp = _data.Exp;

			// Caps the gauge at the instance's maximum level, cast to uint.
			m_lvGauge.GetGaugeExp().SetLvCap((uint)_data.LevelMax);

			// 先頭のスキルを取得
			List<uint> idList = _data.GetAllSkillList();
			// When the instance has no skills, the label is not written and keeps whatever text it
			// had before.
			if (0 < idList.Count)
			{
				// Only the first id in the list is looked up in the skill master to give the label
				// text.
				m_skillName.Text = Master.SkillAccessor.Find(idList[0]).name;
			}

			// SetInfoType currently has no effect, so this call changes nothing.
			SetInfoType(m_infoType);
			// Runs last, after m_instanceData holds _data, so the master-only skill branch in
			// SetFromDetail is skipped and the skill chosen above stays.
			SetFromDetail(_data.Detail);
		}

		/// <summary>
		/// サムネイルの情報を現在のIDから再読み込みする
		/// </summary>
		public override void ReloadDataFromCurrentId()
		{
			// A non-zero serial id means the data came from a real instance, which is re-read from
			// the fragments cache; otherwise the master id is used. When both are 0, no data is
			// reloaded.
			if (m_instanceData.SerialId != 0)
			{
				var instData = ResponseCacheBase<FragmentsCache>.Instance.Find(m_instanceData.SerialId);
				
				// If the cache no longer holds the serial id, the old data stays on screen; the
				// button state is still reapplied below.
				if (instData != null)
				{
					SetFromInstance(instData);
				}
			}
			else if (detailData.fragments_id != 0)
			{
				SetFromDetail(Master.FragmentsAccessor.Find(detailData.fragments_id));
			}

			// Reapplied after the reload so visibility, the equip state and lock alerts reflect
			// the refreshed data.
			SetButtonState(m_buttonState);
		}

		/// <summary>
		/// サムネイルの情報を、マスタ情報格納クラスを使って差分を設定する
		/// </summary>
		/// <param name="_data">サムネイルのデータ.</param>
		public void SetDiffInstance(QmaFragmentsData _data)
		{
			m_instanceDataDiff = _data;
		}

		/// <summary>
		/// サムネイルの情報を、マスタ情報格納クラスを使って設定する.
		/// </summary>
		/// <param name="_detail">詳細パラメータ.</param>
		public void SetFromDetail(QmaTableTypes.FragmentsDetail _detail)
		{
			// パラメータの記録
			m_detailData = _detail;

			// 名前
			thumbnailName = _detail.name;

			// レアリティ
			rarity = _detail.rarity;

			// 属性
			m_attribute.attribute = _detail.emblem;

			// スキル（かけらから呼ぶ場合はここで入れてしまう）
			if (0 < _detail.skill_id && m_instanceData == null)
			{
				// Runs only when there is a skill id and no instance object. With an instance,
				// SetFromInstance has already chosen the first skill from the instance's list.
				m_skillName.Text = Master.SkillAccessor.Find(_detail.skill_id).name;
			}

			// ツールチップ
			ToolTipText = _detail.name;

			// イラストのアセット名を取得してロードする
			FragmentsAssetUtils.FragmentsSize fragmentsAssetSize = FragmentsAssetUtils.ThumbSizeToFragmentsSize(m_illustSize);
			// The illustration size is mapped to an asset size, and this is combined with the
			// prefab name to give the bundle name.
			string abName = FragmentsAssetUtils.GetFragmentsAssetName(_detail.prefab_name, fragmentsAssetSize);
			// The load runs on the global coroutine manager, not on this component. It is tagged
			// with a name built from the bundle name.
			GlobalCoroutineManager.Instance.Go(
				LoadDefferdAssets(abName),
				abName + "LoadDefferd"
			);
		}

		/// <summary>
		/// Defferredアセットロード.
		/// </summary>
		/// <param name="_abName">Deferredアセット名.</param>
		/// <returns></returns>
		private System.Collections.IEnumerator LoadDefferdAssets(string _abName)
		{
			// イラストサイズによってDeferredアセットが必要かを切り替える
			bool bNeedLoadAsset = false;
			// Only sizes ordered at or after Thumbnail need the deferred bundle. This depends on
			// the declaration order of FragmentsIllustSize.
			if (ElementIllust.FragmentsIllustSize.Thumbnail <= m_illustSize)
			{
				bNeedLoadAsset = true;
			}

			// 呼ぶ必要があるアセットの場合
			if (bNeedLoadAsset)
			{
				// 破棄の判定
				if (m_abDeferrdSetup != null && m_loadedAbName != _abName)
				{
					// 破棄
					m_abDeferrdSetup = null;
					// A setup held for a different bundle name is dropped so that the block below
					// reads the requested one.
					m_loadedAbName = null;
				}

				// ロード開始
				if (m_abDeferrdSetup == null)
				{
					// This flag is flipped by the completion callback below; the loop polls it
					// instead of checking the setup for null.
					bool bEndCoroutine = false;
					m_abDeferrdSetup = new AbDeferredSetup();
					GlobalCoroutineManager.Instance.Go(
						m_abDeferrdSetup.CoRead(_abName),
						_abName + "CoRead",
						() =>
						{
							bEndCoroutine = true; // シーン終了直前再生を考慮し null 判定に頼らない
						}
					);
					// Waits one frame at a time until CoRead has reported completion.
					while (!bEndCoroutine)
					{
						yield return null;
					}

					// After the read completes, one more frame passes before the illustration is
					// built.
					yield return null;
				}
			}

			// 呼ぶ必要のないアセットの場合、無条件で削除
			else
			{
				// Sizes below Thumbnail need no deferred bundle, so any held setup and name are
				// released before the illustration is built.
				m_abDeferrdSetup = null;
				m_loadedAbName = null;
			}

			// 作成
			m_illust.SetFromFragmentsId(m_detailData.fragments_id, m_illustSize, m_bUseLuminous);
		}

		/// <summary>
		/// 枠の見た目設定.
		/// </summary>
		/// <param name="_rarity">レアリティ.</param>
		private void SetRarity(QmaEnums.Rarity _rarity)
		{
			// Keeps the stored rarity, the frame and the rarity icon in step.
			m_rarity = _rarity;
			m_frame.rarity = _rarity;
			m_rarityIcon.rarity = _rarity;
		}

		/// <summary>
		/// ボタンの挙動に応じて見た目を挙動を定義する.
		/// </summary>
		/// <param name="_buttonState">ボタンの挙動を渡す列挙子の状態.</param>
		private void SetButtonState(ButtonState _buttonState)
		{
			// One row per ButtonState in enum order, giving the touch mode, the collision flag and
			// the visibility preset. For example, View has value 3, so row 3 applies: tooltip
			// touch, no collision and the List preset. The table is rebuilt on every call.
			ButtonStateRow<ButtonMode, bool, VisibleSetting>[] visibleSettingArray =
			{
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.Button, true, VisibleSetting.Basic),       // ButtonState.Empty
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.Button, true, VisibleSetting.Basic),       // ButtonState.EquipSlot
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.Button, false, VisibleSetting.Basic),      // ButtonState.LockedSlot
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.ToolTip, false, VisibleSetting.List),      // ButtonState.View
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.Button, true, VisibleSetting.List),        // ButtonState.EquipSelect
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.Button, true, VisibleSetting.List),        // ButtonState.CombineBase
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.SelectLost, true, VisibleSetting.List),    // ButtonState.CombineSozai
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.SelectLost, true, VisibleSetting.List),    // ButtonState.WeaponCombineSozai
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.SelectLost, true, VisibleSetting.List),    // ButtonState.Sell

				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.ToolTip, true, VisibleSetting.Reward),     // ButtonState.Get
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.ToolTip, true, VisibleSetting.Basic),      // ButtonState.BattleResult
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.ToolTip, true, VisibleSetting.Basic),      // ButtonState.WisemanTrial
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.Button, false, VisibleSetting.Basic),      // ButtonState.Battle
                new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.ToolTip, false, VisibleSetting.Basic),      // ButtonState.Detail
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>(ButtonMode.SelectLost, true, VisibleSetting.List),	// ButtonState.LimitBreakSozai
			};

			// Stored before the length check, so the buttonState getter reports the new value even
			// when the rows are not applied.
			m_buttonState = _buttonState;

			// With 15 members and 15 rows the lengths match; any mismatch returns early so the
			// index below cannot go out of range.
			if (visibleSettingArray.Length != System.Enum.GetValues(typeof(ButtonState)).Length)
			{
				return;
			}

			// Enum values run from 0 with no gaps, because only Empty is given an explicit value,
			// so the cast is a valid row index.
			ButtonStateRow<ButtonMode, bool, VisibleSetting> data = visibleSettingArray[(int)m_buttonState];
			touchMode = data.touchMode;
			SetCollisionEnable(data.collision);

			ElementVisibleSettings visibleSetting = ElementVisibleSettings.GetSetting(data.visibleSettings);
			// The preset is applied through UpdateButtonState, where the base class handles it
			// first.
			UpdateButtonState(visibleSetting);
		}


		/// <summary>
		/// ボタンの状態更新
		/// </summary>
		public override void UpdateButtonState(ElementVisibleSettings _settings)
		{
			// Stays true in every case except a locked WeaponCombineSozai. There it keeps
			// interaction off in the equip check that follows.
			var bISel = true;
			// The base class applies the preset first; then every element of this class is hidden,
			// and each case re-enables only what it shows.
			base.UpdateButtonState(_settings);

			m_rarityIcon.Visible = false;
			m_frame.Visible = false;
			m_lvGauge.Visible = false;
			m_lvGauge.GetGaugeExp().SetGaugeVisible(false);
			m_equip.Visible = false;
			m_customLevel.Visible = false;
			m_price.Visible = false;
			m_attribute.Visible = false;
			m_skillName.Visible = false;

			// The equip state is cleared before it is recomputed, so a thumbnail refilled with
			// unequipped data does not keep the old badge.
			m_equip.equipCharaId = QmaEnums.CharaId.Invalid;
			m_equip.equipState = ElementEquip.EquipState.NotEuquipped;
			// A fragment counts as equipped only when it is a real instance with a non-zero serial
			// id and its character id is valid.
			if (m_instanceData != null
				&& m_instanceData.SerialId != 0
				&& m_instanceData.EquipCharaId != QmaEnums.CharaId.Invalid)
			{
				m_equip.equipCharaId = m_instanceData.EquipCharaId;

				// A character found in the cached deck marks the fragment as used by the party;
				// any other valid character means it is used outside the party.
				if (ResponseCacheBase<CharacterCache>.Instance.Deck.Exists(_data =>
					(_data.CharaId == m_instanceData.EquipCharaId)))
				{
					m_equip.equipState = ElementEquip.EquipState.UsedByParty;
				}
				else
				{
					m_equip.equipState = ElementEquip.EquipState.UsedByOutOfParty;
				}
			}

			// Square is the default for every state; only Battle switches to the Default shape.
			SetRectType(RectType.Square);
			switch (m_buttonState)
			{
				// A locked slot shows an empty background with no illustration, gets the NotOpen
				// alert and cannot be interacted with.
				case ButtonState.LockedSlot:
					// サムネイルを空にする
					if (m_bg != null)
					{
						m_bg.SetEmpty();
					}

					m_illust.Visible = false;
					AddAlert(ElementAlert.Alert.NotOpen);
					SetInteractableInner(false);
					break;
				case ButtonState.Empty:
					// サムネイルを空にする
					if (m_bg != null)
					{
						m_bg.SetEmpty();
					}

					// An empty slot hides the illustration but adds no alert and leaves
					// interaction as it is.
					m_illust.Visible = false;
					break;
				case ButtonState.EquipSlot:

					// Without a real instance, only the background is emptied and all elements
					// stay hidden.
					if (m_instanceData == null || m_instanceData.SerialId == 0)
					{
						if (m_bg != null)
						{
							m_bg.SetEmpty();
						}
					}
					else
					{
						m_rarityIcon.Visible = true;
						m_frame.Visible = true;
						m_lvGauge.Visible = true;
						m_attribute.Visible = true;
						m_customLevel.Visible = true;
					}

					break;
				case ButtonState.EquipSelect:
					if (m_instanceData == null || m_instanceData.SerialId == 0)
					{
						if (m_bg != null)
						{
							m_bg.SetEmpty();
						}
						// For an empty selection slot, the alert text comes from the string master
						// under this key.
						SetAlert(Master.StringAccessor.Get("CHARAEQUIP_DELETE"));
					}
					else
					{
						m_skillName.Visible = true;
						m_rarityIcon.Visible = true;
						m_frame.Visible = true;
						m_lvGauge.Visible = true;
						m_equip.Visible = true;
						m_customLevel.Visible = true;
						m_attribute.Visible = true;
					}
					break;
				// Shows every element except the price; no alerts and no interaction changes.
				case ButtonState.CombineBase:
					m_skillName.Visible = true;
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_lvGauge.Visible = true;
					m_equip.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;
					break;
				case ButtonState.CombineSozai:
					m_skillName.Visible = true;
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_lvGauge.Visible = true;
					m_equip.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;

					// ロック中
					if (instanceData.Locked)
					{
						AddAlert(ElementAlert.Alert.Locked);
					}
					else
					{
						RemoveAlert(ElementAlert.Alert.Locked);
					}

					// 装備中
					var bEquip = equipCharaId != QmaEnums.CharaId.Invalid;
					// equipCharaId reads m_equip, which was filled from the instance data at the
					// top of this method.
					if (bEquip)
					{
						AddAlert(ElementAlert.Alert.Equipped);
					}
					else
					{
						RemoveAlert(ElementAlert.Alert.Equipped);
					}

					// アラートが付いたら 非選択にする
					if (0 < Alert.GetAlertCount())
					{
						// Any alert at all deselects the thumbnail and disables it, including
						// alerts not removed in this case. When there are none, the outer
						// interactable flag decides.
						selected = false;
						SetInteractableInner(false);
					}
					else
					{
						SetInteractableInner(interactableOuter && bISel);
					}
					break;
				case ButtonState.LimitBreakSozai: // キャラ限界突破素材
					m_skillName.Visible = true;
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_lvGauge.Visible = true;
					m_equip.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;

					// ロック中
					if (instanceData.Locked)
					{
						AddAlert(ElementAlert.Alert.Locked);
					}
					else
					{
						RemoveAlert(ElementAlert.Alert.Locked);
					}

					// 装備中
					var bEquipWpn = equipCharaId != QmaEnums.CharaId.Invalid;
					if (bEquipWpn)
					{
						AddAlert(ElementAlert.Alert.Equipped);
					}
					else
					{
						RemoveAlert(ElementAlert.Alert.Equipped);
					}

					// かけらのランクが4を超えている
					if (4 <= rank)
					{
						// For example, rank 4 adds FragmentsLimit, which makes the alert count
						// non-zero, so the material cannot be selected.
						AddAlert(ElementAlert.Alert.FragmentsLimit);
					}

					// アラートが付いたら 非選択にする
					if (0 < Alert.GetAlertCount())
					{
						selected = false;
						SetInteractableInner(false);
					}
					else
					{
						SetInteractableInner(interactableOuter && bISel);
					}
					break;
				case ButtonState.WeaponCombineSozai:
					m_skillName.Visible = true;
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_lvGauge.Visible = true;
					m_equip.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;

					//--------
					// 排他的制御
					//--------
					// ロック中
					if (instanceData.Locked)
					{
						// A locked fragment is deselected and disabled. bISel becomes false so
						// that the equip check's else branch below cannot enable it again.
						selected = false;
						SetInteractableInner(false);
						bISel = false;
						AddAlert(ElementAlert.Alert.Locked);
					}
					else
					{
						SetInteractableInner(interactableOuter && bISel);
						RemoveAlert(ElementAlert.Alert.Locked);
					}

					// 装備中
					var weaponEquipped = equipCharaId != QmaEnums.CharaId.Invalid;
					if (weaponEquipped)
					{
						selected = false;
						SetInteractableInner(false);
						AddAlert(ElementAlert.Alert.Equipped);
					}
					else
					{
						// For an unlocked, unequipped fragment this restores interaction from the
						// outer flag. For a locked one, bISel keeps it false: interactableOuter &&
						// false gives false.
						SetInteractableInner(interactableOuter && bISel);
						RemoveAlert(ElementAlert.Alert.Equipped);
					}
					break;
				case ButtonState.Sell:
					m_skillName.Visible = true;
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_lvGauge.Visible = true;
					m_equip.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;
					// Sell is the only state that shows the price. Only the lock blocks selection
					// here; the equip badge is shown but adds no alert.
					m_price.Visible = true;
					//--------
					// 排他的制御
					//--------
					// ロック中
					if (instanceData.Locked)
					{
						selected = false;
						SetInteractableInner(false);
						AddAlert(ElementAlert.Alert.Locked);
					}
					else
					{
						SetInteractableInner(interactableOuter && bISel);
						RemoveAlert(ElementAlert.Alert.Locked);
					}
					break;
				// View and Get share a display with rarity, frame, custom level and attribute, but
				// no gauge.
				case ButtonState.View:
				case ButtonState.Get:
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;
					break;
				case ButtonState.BattleResult:
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_lvGauge.Visible = true;
					// Battle results show the experience bar and enable the level-up display on
					// the gauge.
					m_lvGauge.GetGaugeExp().SetGaugeVisible(true);
					m_lvGauge.GetGaugeExp().SetDispPlayLvUp(true);
					m_customLevel.Visible = true;
					m_attribute.Visible = true;
					break;
				case ButtonState.WisemanTrial:
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_attribute.Visible = true;
					break;
				case ButtonState.Battle:
					// Hides the name, rarity icon and attribute, leaving only the frame, and uses
					// the Default shape instead of Square.
					thumbnailNameVisible = false;
					m_rarityIcon.Visible = false;
					m_frame.Visible = true;
					m_attribute.Visible = false;
					SetRectType(RectType.Default);
					break;
				case ButtonState.Detail:
					m_rarityIcon.Visible = true;
					m_frame.Visible = true;
					m_customLevel.Visible = true;
					m_attribute.Visible = true;
					break;
				default:
					// Every member has its own case, so this branch is reached only for a value
					// outside the enum.
					break;
			}
		}

		/// <summary>
		/// かけら情報の表示タイプを設定する.
		/// </summary>
		/// <param name="_infoType">かけら情報の表示タイプ.</param>
		private void SetInfoType(FragmentsInfoType _infoType)
		{
			// 現在は何も処理はない
		}

		/// <summary>
		/// サムネイルの表示設定を行う.
		/// </summary>
		/// <param name="_settings">サムネイルの設定.</param>
		public override void SetThumbnailSettings(ThumbnailSettings _settings)
		{
			base.SetThumbnailSettings(_settings);

			// The skill label is scaled with the same name scale the settings give.
			m_skillName.transform.localScale = _settings.ScaleName;
		}

		/// <summary>
		/// ボタンをロングタップしたときに呼ばれる処理.
		/// </summary>
		protected override void OnButtonLongPress()
		{
			// The base handling runs first; then m_onLongTap is raised with this thumbnail.
			base.OnButtonLongPress();

			// イベント発火.
			m_onLongTap.Invoke(this);
		}
	}
}
