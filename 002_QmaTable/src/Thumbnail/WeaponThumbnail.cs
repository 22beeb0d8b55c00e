/*
 * A Unity thumbnail for one weapon that shows its illustration, rarity, skill fragment slots,
 * custom level, price, power and equip status. Data arrives through SetFromInstance for a cached
 * weapon instance, or SetFromDetail for master data. A serial id of 0 falls back to a character's
 * default weapon. ReloadDataFromCurrentId re-reads whichever source the current ids point to.
 * SetButtonState picks a behavior row from a table indexed by the enum. UpdateButtonState then
 * hides every weapon element, works out equip status from the party deck, and shows only what the
 * state needs.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Thumbnail;

namespace Thumbnail
{
	public class WeaponThumbnail : ThumbnailBase
	{
		/// <summary>
		/// SetButtonState indexes its row table by these values' ordinals, so adding, removing or
		/// reordering a value needs a matching row at the same position.
		/// </summary>
		public enum ButtonState
		{
			EquipSlot,
			EquipSelect,
			CombineSelectBase,
			CombineSelectSozai,
			Sell,
			Get,
			EmptyButton,
			View,
		}

		/// <summary>
		/// Starts as an empty instance so serialId and the status getters have something to read
		/// before data is set. SetFromInstance may replace it with null.
		/// </summary>
		private QmaWeaponInstanceData m_instanceData = new QmaWeaponInstanceData();
		private QmaWeaponInstanceData m_instanceDataDiff = null;
		/// <summary>
		/// Left at its default until SetFromDetail runs; ReloadDataFromCurrentId treats a weapon_id
		/// of 0 as having no master data to reload.
		/// </summary>
		private QmaTableTypes.WeaponDetail m_detailData = default(QmaTableTypes.WeaponDetail);
		/// <summary>
		/// Character whose default weapon is shown. SetFromInstance resets it to Invalid, and it is
		/// passed to every status lookup.
		/// </summary>
		private QmaEnums.CharaId m_defaultWeaponCharaId = QmaEnums.CharaId.Invalid;
		private DateTime m_getTime = DateTime.MinValue;

		private QmaEnums.Rarity m_rarity;

		//装備スロット
		[SerializeField, HeaderAttribute("ゲームオブジェクト")] private ElementEquip m_equip;

		//スキルスロット
		[SerializeField] private ElementSetFragments m_fragmentsSlot;

		//カスタム値

		[SerializeField] private ElementCustomLevel m_customLevel;

		//金額表示
		[SerializeField] private ElementPrice m_price;

		//パワー表示
		[SerializeField] private ElementText m_power = null;

		WeaponInfoType m_infoType = WeaponInfoType.None;
		ButtonState m_buttonState;

		#region プロパティ
		public QmaWeaponInstanceData instanceData { get { return m_instanceData; } }
		public QmaTableTypes.WeaponDetail detailData { get { return m_detailData; } }

		public UInt32 weaponId { get { return m_detailData.weapon_id; } }

		public UInt32 customLevel { get { return m_customLevel.level; } }

		/// <summary>
		/// Each status is fetched through ResponseCacheUtil on every read, using the instance
		/// serial id together with the default-weapon character; nothing is cached here.
		/// </summary>
		public UInt32 hp { get { return ResponseCacheUtil.GetWeaponStatus(m_instanceData.SerialId, m_defaultWeaponCharaId, ResponseCacheUtil.Status.Hp); } }
		public UInt32 atk { get { return ResponseCacheUtil.GetWeaponStatus(m_instanceData.SerialId, m_defaultWeaponCharaId, ResponseCacheUtil.Status.Atk); } }
		public UInt32 def { get { return ResponseCacheUtil.GetWeaponStatus(m_instanceData.SerialId, m_defaultWeaponCharaId, ResponseCacheUtil.Status.Def); } }
		public UInt32 tec { get { return ResponseCacheUtil.GetWeaponStatus(m_instanceData.SerialId, m_defaultWeaponCharaId, ResponseCacheUtil.Status.Tec); } }

		public UInt32 customLv { get { return m_instanceData.level; } }

		/// <summary>
		/// Any state other than NotEuquipped counts, so both party use and out-of-party use report
		/// true.
		/// </summary>
		public bool isEquipped { get { return m_equip.equipState != ElementEquip.EquipState.NotEuquipped; } }

		public UInt32 price
		{
			get { return m_price.price; }
			set { m_price.price = value; }
		}

		public QmaEnums.Rarity rarity
		{
			get { return m_rarity; }
			set { SetRarity(value); }
		}

		public ButtonState buttonState
		{
			get { return m_buttonState; }
			set { SetButtonState(value); }
		}

		public WeaponInfoType infoType
		{
			get { return m_infoType; }
			set { SetInfoType(value); }
		}

		public DateTime getTime
		{
			get { return m_getTime; }
			set { m_getTime = value; }
		}

		public ElementEquip.EquipState equipState
		{
			get { return m_equip.equipState; }
			// Both setters go through SetEquipState and pass the other property's current value,
			// so only the assigned part changes.
			set { SetEquipState(value, equipCharaId); }
		}

		public QmaEnums.CharaId equipCharaId
		{
			get { return m_equip.equipCharaId; }
			set { SetEquipState(equipState, value); }
		}

		public int skillCount
		{
			get { return m_instanceData.Skill.Count; }
		}

		public UInt32 skillMax
		{
			get { return m_instanceData.MaxSkill; }
		}

		public ElementSetFragments SkillSlots
		{
			get { return m_fragmentsSlot; }
		}
		#endregion

		/// <summary>
		/// 自分のサムネイルタイプを取得
		/// </summary>
		public override Kind kind { get { return Kind.Weapon; } }

		/// <summary>
		/// シリアルID
		/// </summary>
		public override UInt64 serialId { get { return m_instanceData != null ? m_instanceData.SerialId : 0; } }

		/// <summary>
		/// アイテムID(リ除外処理などの為)
		/// </summary>
		public override UInt32 itemId { get { return m_detailData.weapon_id; } }

		#region 固定処理系

		/// <summary>
		/// スタート処理
		/// </summary>
		protected override void Awake()
		{
			base.Awake();


		}

		/// <summary>
		/// 初期化処理、初回Awake()時に呼ばれます
		/// </summary>
		public override void Initialize()
		{
			// Resets every data field to empty: a new instance, empty detail, no default
			// character, minimum get time, Normal rarity and EquipSlot state. It does not re-apply
			// the button state or touch the elements.
			base.Initialize();

			//武器インスタンスデータ
			m_instanceData = new QmaWeaponInstanceData();
			m_instanceDataDiff = null;

			//テーブルデータ
			m_detailData = new QmaTableTypes.WeaponDetail();

			//装備情報
			m_defaultWeaponCharaId = QmaEnums.CharaId.Invalid;


			m_getTime = DateTime.MinValue;

			m_rarity = QmaEnums.Rarity.Normal;

			m_infoType = WeaponInfoType.None;

			m_buttonState = ButtonState.EquipSlot;
		}

		/// <summary>
		/// エレメントのInitializeのみ呼び出します。
		/// </summary>
		public override void InitializeElements()
		{
			base.InitializeElements();

			m_equip.Initialize();

			m_price.Initialize();

			m_power.Initialize();


			m_customLevel.Initialize();

			m_fragmentsSlot.Initialize();
		}

		/// <summary>
		/// Inspectorにアタッチ時に呼び出される
		/// </summary>
		private new void Reset()
		{
			// Unity calls Reset when the component is added or reset in the inspector. It fills
			// the serialized references by searching children, inactive ones included. m_power is
			// not searched, so it has to be assigned in the inspector.
			base.Reset();

			m_equip = GetComponentInChildren<ElementEquip>(true);

			m_fragmentsSlot = GetComponentInChildren<ElementSetFragments>(true);

			m_customLevel = GetComponentInChildren<ElementCustomLevel>(true);

			m_price = GetComponentInChildren<ElementPrice>(true);
		}

		#endregion
		
		#region 汎用的処理

		/// <summary>
		/// 武器インスタンス情報をセットする
		/// </summary>
		/// <param name="_data"></param>
        public void SetFromInstance(QmaWeaponInstanceData _data, QmaEnums.CharaId _charaId = QmaEnums.CharaId.Invalid)
		{
			// Stored even when null; serialId then reports 0 and the null branch below shows the
			// default weapon.
			m_instanceData = _data;
			m_defaultWeaponCharaId = QmaEnums.CharaId.Invalid;
			// A default DateTime, which holds the same value as DateTime.MinValue, until the data
			// supplies its own time.
			m_getTime = new DateTime();
			// Cleared before anything else so skills from a previously shown weapon do not remain.
			m_fragmentsSlot.Clear();

            if (_data != null)
            {
                m_getTime = _data.GetTime;

                m_customLevel.level = _data.level;
                m_price.price = _data.SellPrice;
                isLock = _data.Locked;
                {
                    // Only Used or NotEuquipped is set here. UpdateButtonState later turns Used
                    // into party or out-of-party use.
                    if (_data.EquipCharaId == QmaEnums.CharaId.Invalid)
                    {
                        SetEquipState(ElementEquip.EquipState.NotEuquipped, QmaEnums.CharaId.Invalid);
                    }
                    else
                    {
                        SetEquipState(ElementEquip.EquipState.Used, _data.EquipCharaId);
                    }
                }

                for (int i = 0; i < _data.Skill.Count; i++)
                {
                    m_fragmentsSlot.AddSkill(_data.Skill[i]);
                }

                ElementWeaponBackGround bg = m_bg as ElementWeaponBackGround;
                if (bg != null)
                {
                    // The background gets as many slots as the instance's MaxSkill.
                    bg.SetSlonNum((int)_data.MaxSkill);
                }


                //表示要素セット
                if (m_instanceData.SerialId == 0)
                {
                    // Serial id 0 means there is no owned weapon, so _charaId's default weapon is
                    // shown instead. With Invalid, SetDefaultWeapon changes nothing and the
                    // previous detail stays.
                    SetDefaultWeapon(_charaId);
                }
                else
                {
                    this.SetFromDetail(_data.Detail);
                }
            }
            else
            {
                SetDefaultWeapon(_charaId);
            }
		}

		/// <summary>
		/// 現在セットされているインスタンスデータでセットし直す
		/// </summary>
		public override void ReloadDataFromCurrentId()
		{
			// Prefers the cached instance by serial id, and otherwise the master entry by weapon
			// id; with neither, the data is left unchanged. The button state is re-applied
			// afterwards because SetFromInstance overwrites the equip state and the visibility
			// depends on it.
			if( serialId != 0 )
			{
				var data = ResponseCacheBase<WeaponCache>.Instance.Find(serialId);
				SetFromInstance( data, QmaEnums.CharaId.Invalid );
			}
			else
			if( m_detailData.weapon_id != 0 )
			{
				var data = Master.WeaponAccessor.Find(m_detailData.weapon_id);
				SetFromDetail( data );
			}

			SetButtonState( m_buttonState );
		}

		void SetDefaultWeapon( QmaEnums.CharaId _charaId )
		{
			// Looks up the character's default_weapon_id in master data and shows that weapon; an
			// Invalid id is a no-op.
			if (_charaId != QmaEnums.CharaId.Invalid)
			{
				m_defaultWeaponCharaId = _charaId;
				QmaTableTypes.CharacterDetail charaDetail = Master.CharacterAccessor.Find(m_defaultWeaponCharaId);
				QmaTableTypes.WeaponDetail weaponDetail = Master.WeaponAccessor.Find(charaDetail.default_weapon_id);
				SetFromDetail(weaponDetail);
			}

		}

        /// <summary>
        /// 差分用の武器インスタンス情報をセットする
        /// </summary>
        /// <param name="_data"></param>
        public void SetDiffInstance(QmaWeaponInstanceData _data)
		{
			m_instanceDataDiff = _data;
		}

		/// <summary>
		/// 詳細テーブルから、表示情報のセットアップ
		/// </summary>
		/// <param name="_detail"></param>
		public void SetFromDetail(QmaTableTypes.WeaponDetail _detail)
		{
			m_detailData = _detail;
			
			thumbnailName = _detail.name;
			rarity = _detail.rarity;
			// An instance with WeaponId 0 holds no weapon, so the slot count is zeroed and
			// fragments are cleared. Otherwise the slots set by SetFromInstance stay.
			if (m_instanceData != null)
			{
				if (m_instanceData.WeaponId == 0)
				{
					ElementWeaponBackGround bg = m_bg as ElementWeaponBackGround;
					if (bg != null)
					{
						bg.SetSlonNum(0);
					}
					m_fragmentsSlot.Clear();
				}
			}
			m_illust.SetFromWeaponId(_detail.weapon_id);
			// The power text is the master atk value, not the atk property, which goes through
			// ResponseCacheUtil.
			m_power.Text = _detail.atk.ToString();

			{
				// The tooltip has two lines, the weapon name and the name of its equip category,
				// and each ends with the newline that AppendLine adds.
				StringBuilder toolTip = new StringBuilder();
				toolTip.AppendLine(_detail.name);
				toolTip.AppendLine(Master.StringAccessor.GetEquipTypeName(_detail.equip_category));
				ToolTipText = toolTip.ToString();
			}
		}

		void SetEquipState(ElementEquip.EquipState _equipState, QmaEnums.CharaId _charaId)
		{
			m_equip.equipState = _equipState;
			m_equip.equipCharaId = _charaId;
		}

		void SetWeaponId( uint _weaponId )
		{
			m_illust.SetFromWeaponId( _weaponId );
		}

		/// <summary>
		/// レアリティをセットする
		/// </summary>
		/// <param name="_rarity"></param>
		private void SetRarity(QmaEnums.Rarity _rarity)
		{
			m_rarity = _rarity;
		}

		//ボタンステート
		private void SetButtonState(ButtonState _buttonState)
		{
			// Rows follow ButtonState order: touch mode, collision, text scale and
			// visible-settings preset. For example, Sell has index 4, which gives SelectLost,
			// collision on, scale 1.2 and the List preset.
			var coordinateList = new ButtonStateRow<ThumbnailBase.ButtonMode, bool, float, VisibleSetting>[]
			{
				//装備枠
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.Button, true, 1.2f, VisibleSetting.Basic),
				//装備選択画面
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.Button, true, 1.2f, VisibleSetting.List),
				//合成選択（ベース）
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.Button, true, 1.2f, VisibleSetting.List),
				//合成選択（素材）
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.SelectLost, true, 1.2f, VisibleSetting.List),
				//売却選択
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.SelectLost, true, 1.2f, VisibleSetting.List),
				//入手画面
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.ToolTip, true, 1.2f, VisibleSetting.Reward),
				//キャラ装備選択画面、空ボタン
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.Button, true, 1.2f, VisibleSetting.Basic),
				//閲覧
				new ButtonStateRow<ButtonMode, bool, float, VisibleSetting>( ButtonMode.ToolTip, false, 1.2f, VisibleSetting.Basic),
			};

			// Stored before the length check, so the getter reports the new state even when the
			// table and enum sizes differ; in that case nothing else is applied.
			m_buttonState = _buttonState;

			if( Enum.GetValues(typeof(ButtonState)).Length != coordinateList.Length )
				return;

			var coordinate = coordinateList[ (int)m_buttonState ];

			touchMode = coordinate.touchMode;
			SetCollisionEnable( coordinate.collision );
			SetTextScales( coordinate.scaleMoreText );

			ElementVisibleSettings settings = ElementVisibleSettings.GetSetting(coordinate.visibleSettings);

			UpdateButtonState( settings );
		}

		public override void UpdateButtonState( ElementVisibleSettings _settings )
		{
			bool interactable=true;

			// The base call runs first. Then every weapon-specific element is hidden, and the
			// switch below shows only the ones this state needs.
			base.UpdateButtonState( _settings );
			
			m_fragmentsSlot.Visible = false;
			m_equip.Visible = false;
			m_customLevel.Visible = false;
			m_price.Visible = false;
			m_power.Visible = false;
			SetRectType( RectType.Square );
			
			// Reset through the property, so equipCharaId is kept. Only an owned, equipped weapon
			// is then marked: UsedByParty if its character is in the cached deck, or
			// UsedByOutOfParty otherwise.
			equipState = ElementEquip.EquipState.NotEuquipped;
			if (m_instanceData != null)
            {
                if (m_instanceData.SerialId != 0)
                {
                    if (m_instanceData.EquipCharaId != QmaEnums.CharaId.Invalid)
                    {
                        m_equip.equipCharaId = m_instanceData.EquipCharaId;

                        var deck = ResponseCacheBase<CharacterCache>.Instance.Deck;

                        if (deck.Exists((_data) => { return _data.CharaId == m_instanceData.EquipCharaId; }))
                        {
                            m_equip.equipState = ElementEquip.EquipState.UsedByParty;
                        }
                        else
                        {
                            m_equip.equipState = ElementEquip.EquipState.UsedByOutOfParty;
                        }
                    }
                }
			}
			
			switch (m_buttonState)
			{
				case ButtonState.EquipSlot:
				{
					m_equip.Visible = true;
				}
				break;
				case ButtonState.Get:
				{
					m_power.Visible = true;
					m_fragmentsSlot.Visible = true;
				}
				break;
				case ButtonState.EquipSelect:
				{
					// With no owned weapon, EquipSelect shows an empty slot with no illustration
					// and an alert whose text comes from the CHARAEQUIP_DELETE string.
					if (m_instanceData == null || m_instanceData.SerialId == 0)
					{
						m_bg.SetEmpty();
						m_illust.Visible = false;

						SetAlert(Master.StringAccessor.Get("CHARAEQUIP_DELETE"));
					}
					else
					{
						m_fragmentsSlot.Visible = true;
						m_equip.Visible = true;
						m_power.Visible = true;
					}
				}
				break;
				case ButtonState.EmptyButton:
				{
					m_illust.Visible = false;
					m_bg.SetEmpty();
				}
				break;
				case ButtonState.CombineSelectBase:
				{
					m_fragmentsSlot.Visible = true;
					m_equip.Visible = true;
				}
				break;
				case ButtonState.CombineSelectSozai:
				{
					m_fragmentsSlot.Visible = true;
					m_equip.Visible = true;

					//必要なら、ここで取れない時ボタンをoffにして、赤色のアラートを入れる
					if (instanceData.Locked == true)
					{
						selected = false;
						SetInteractableInner(false);
						// Remembered so that the equipped check below does not re-enable a locked
						// weapon. A locked, unequipped weapon reaches
						// SetInteractableInner(interactableOuter && false) and stays off with only
						// the Locked alert.
						interactable = false;

						
						AddAlert(ElementAlert.Alert.Locked);
					}
					else
					{
						SetInteractableInner(interactableOuter && interactable);
						
						RemoveAlert(ElementAlert.Alert.Locked);
					}

					//装備中の場合は、ロックとは別に、ここで取れない時ボタンをoffにして、赤色のアラートを入れる
					//装備中かどうか
					bool	is_EquipCharaId = (equipCharaId != QmaEnums.CharaId.Invalid);
					// Equipped weapons are deselected, disabled and given an Equipped alert,
					// independently of the lock alert.
					if	(is_EquipCharaId == true)
					{
						selected = false;
						SetInteractableInner(false);
						AddAlert(ElementAlert.Alert.Equipped);
					}
					else
					{
						SetInteractableInner(interactableOuter && interactable);
						RemoveAlert(ElementAlert.Alert.Equipped);
					}
				}
				break;
				case ButtonState.Sell:
				{
					m_fragmentsSlot.Visible = true;
					m_price.Visible = true;
					m_power.Visible = true;
					m_equip.Visible = true;

					// Selling checks only the lock. An equipped weapon stays selectable and shows
					// its equip element.
					if (instanceData.Locked == true)
					{
						selected = false;
						SetInteractableInner(false);

						AddAlert(ElementAlert.Alert.Locked);
					}
					else
					{
						SetInteractableInner(interactableOuter && interactable);
						
						RemoveAlert(ElementAlert.Alert.Locked);
					}
				}
				break;
				case ButtonState.View:
				{
					// Viewing shows power and skill slots but keeps the other weapon elements
					// hidden.
					m_power.Visible = true;
					m_fragmentsSlot.Visible = true;
				}
				break;
				default:
				{
					
				}
				break;
			}

		}


		private void SetInfoType(WeaponInfoType _infoType)
		{

		}

		#endregion

		/// <summary>
		/// 長押し時の挙動
		/// </summary>
		protected override void OnButtonLongPress()
		{
		}
	}
}
