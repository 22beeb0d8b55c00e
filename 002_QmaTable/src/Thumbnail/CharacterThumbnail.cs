/*
 * Character thumbnail built on ThumbnailBase. It fills the illustration, name, experience gauge,
 * equipment icons, status values and emblem slots either from master detail alone or from server
 * instance data, which also applies that data's detail. Initialize sets up the child elements and
 * wires taps to the character-select event. The buttonState setter picks touch mode, collision and
 * visibility from a table. UpdateButtonState then shows equipment, gauge and emblems only when
 * instance data with a valid character id is present.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using QmaEnums;
using QmaTableTypes;

namespace Thumbnail
{
	public class CharacterThumbnail : ThumbnailBase
	{
		/// <summary>
		/// The values index the settings table in SetButtonState, so their order must match its
		/// rows.
		/// </summary>
		public enum ButtonState
		{
			CharaList,		// キャラ一覧
			PartyEdit,		// パーティー編集
			View,				// 見るだけ
		}

		public class OnCharaSelectEvent : UnityEvent<CharaId> { };

		[SerializeField, Header("キャラ")]
		private ElementExpLv m_expGauge;
		/// <summary>経験値ゲージ</summary>
		public ElementExpLv ElementExpGauge { get { return m_expGauge; } }

		[SerializeField]
		private ElementEquip m_equip;
		/// <summary>装備</summary>
		public ElementEquip Equip { get { return m_equip; } }

		[SerializeField]
		private ElementEquipTypeIcon m_equipType;
		/// <summary>装備アイコン</summary>
		public ElementEquipTypeIcon ElementEquipType { get { return m_equipType; } }

		[SerializeField]
		private ElementEquipFragmentsEmblems m_cardEmblems;
		/// <summary>魔方陣</summary>
		public ElementEquipFragmentsEmblems ElementCardEmblems { get { return m_cardEmblems; } }

		private CharaId m_charaId = CharaId.Invalid;
		private QmaCharacterInstanceData m_instanceData = new QmaCharacterInstanceData();
		private QmaTableTypes.CharacterDetail m_charaDetail = new QmaTableTypes.CharacterDetail();
		private CharaInfoType m_infoType;
		private ButtonState m_buttonState;

		/// <summary>タップ通知イベント(画面確認モード時)</summary>
		private OnCharaSelectEvent m_onCharaSelectEvent = new OnCharaSelectEvent();
		public OnCharaSelectEvent onCharaSelect { get { return m_onCharaSelectEvent; } }

		
		/// <summary>
		/// These hold the last status values, so each single-value setter can pass the other three
		/// to SetStatus unchanged.
		/// </summary>
		private uint m_hp;
		private uint m_atk;
		private uint m_def;
		private uint m_tec;

		/// <summary>種別</summary>
		public override Kind kind { get { return Kind.Character; } }
		/// <summary>シリアルID</summary>
		override public UInt64 serialId { get { return 0; } }
		/// <summary>アイテムID</summary>
		override public UInt32 itemId { get { return (UInt32)m_charaDetail.chara_id; } }
		/// <summary>キャラId</summary>
		public CharaId charaId { get { return m_charaDetail.chara_id; } }
		/// <summary>HP</summary>
		public uint hp { set { SetStatus( value, m_atk, m_def, m_tec ); } get { return m_hp; } }
		/// <summary>ATK</summary>
		public uint atk { set { SetStatus( m_hp, value, m_def, m_tec ); } get { return m_atk; } }
		/// <summary>DEF</summary>
		public uint def { set { SetStatus( m_hp, m_atk, value, m_tec ); } get { return m_def; } }
		/// <summary>TEC</summary>
		public uint tec { set { SetStatus( m_hp, m_atk, m_def, value ); } get { return m_tec; } }
		/// <summary>キャラのサーバーからの情報</summary>
		public QmaCharacterInstanceData instanceData { get { return m_instanceData; } }
		/// <summary>キャラのマスター情報</summary>
		public QmaTableTypes.CharacterDetail detailData { get { return m_charaDetail; } }

		/// <summary>情報表示状態</summary>
		public CharaInfoType infoType  { set { SetInfoType( value ); } get { return m_infoType; } }
		/// <summary>ボタン状態</summary>
		public ButtonState buttonState { set { SetButtonState( value ); } get { return m_buttonState; } }

		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>初期化</summary>
		public override void Initialize()
		{
			base.Initialize();

			// 選択状態
			onTap.AddListener( ( ThumbnailBase _thumb ) =>
			{
				// Reports the id from the detail current at tap time, not the one present when
				// this listener was added.
				m_onCharaSelectEvent.Invoke( m_charaDetail.chara_id );
			});

			m_expGauge.Initialize( ElementExpLv.GaugeType.CharaTHumb, QMAGaugeExp.ExpKind.Character );
			m_equip.Initialize();
			m_equipType.Initialize();
			m_cardEmblems.Initialize();

			// デフォルトでは画面確認モードを使用する
			touchMode = ButtonMode.Button;

			// 表示する情報は非表示にしておく
			infoType = CharaInfoType.None;
		}

		public override void InitializeElements()
		{
			base.InitializeElements();
		}

		/// <summary>コンポーネントを追加/リセットしたときに呼ばれる</summary>
		private void Reset()
		{
			// The editor calls Reset when the component is added or reset; the true argument lets
			// inactive children be found.
			base.Reset();

			// オブジェクトから参照を取得して設定
			m_expGauge = GetComponentInChildren<ElementExpLv>( true );
			m_equip = GetComponentInChildren<ElementEquip>( true );
			m_equipType = GetComponentInChildren<ElementEquipTypeIcon>( true );
			m_cardEmblems = GetComponentInChildren<ElementEquipFragmentsEmblems>( true );
		}

		/// <summary>サーバーから渡された情報からキャラの表示を更新する</summary>
		/// <param name="_data">サーバをから渡された情報</param>
		public void SetFromInstanceData( QmaCharacterInstanceData _data )
		{
			m_instanceData = _data;
			// Detail is applied first, so the illustration and name come from the master data
			// attached to the instance.
			SetFromDetail( _data.MasterDetail );
			m_expGauge.exp = _data.Exp;
			SetStatus( _data.HP, _data.Atk, _data.Def, _data.Tec );

			// 汎用装備情報取得
			var weapon = Master.WeaponAccessor.Find( _data.EquipSet.EquipWeaponId );
			// 装備アイコンセット
			m_equipType.equipType = weapon.equip_category;

			// A nonzero deck position is treated as being in a party.
			if( _data.DeckPosition != 0 ) {
				// 装備品説明可能状態に設定(バトルシーンで使用する)
				m_equip.SetExplainType( ElementEquip.EquipState.PartyIn );
			} else {
				// 所持中状態に設定(フレンド一覧,ボス一覧,ランキング画面から使用する)
				m_equip.SetExplainType( ElementEquip.EquipState.NotEuquipped );
			}

			// 魔法陣の反映
			FragmentsSet fSet = _data.GetFragmentsSet();
			// The slot index advances for every serial, empty ones included, so emblems keep their
			// slots. Example: serials 5, 0, 7 set emblems in slots 0 and 2 and leave slot 1
			// cleared.
			int emblemsNo = 0;
			m_cardEmblems.Clear();
			foreach( UInt64 serId in fSet.GetSerials() ) {
				if( serId != 0 ) {
					m_cardEmblems.SetEmblem( emblemsNo, ResponseCacheBase<FragmentsCache>.Instance.Find( serId ).Detail.emblem );
				}
				emblemsNo++;
			}
		}

		/// <summary>キャラの詳細情報から表示を更新する</summary>
		/// <param name="_detail">キャラの詳細情報</param>
		public void SetFromDetail( QmaTableTypes.CharacterDetail _detail )
		{
			m_charaDetail = _detail;
			m_illust.SetFromCharacterId( _detail.chara_id );
			thumbnailName = _detail.name;
			ToolTipText = null;
		}

		private void SetChara( CharaId _charaId )
		{
			SetFromDetail(
				Master.CharacterAccessor.Find( _charaId )
			);
		}

		public override void ReloadDataFromCurrentId()
		{
			// Instance data takes precedence: a valid instance id re-reads the server data from
			// the cache. Otherwise the master detail is re-read by id, and with neither id valid
			// nothing changes.
			if( m_instanceData.CharaId != CharaId.Invalid ) {
				SetFromInstanceData(
					ResponseCacheBase<CharacterCache>.Instance.Find( m_instanceData.CharaId )
				);
			} else if( detailData.chara_id != CharaId.Invalid ) {
				SetFromDetail(
					Master.CharacterAccessor.Find( detailData.chara_id )
				);
			}
		}

		private void SetStatus( uint hp, uint atk, uint def, uint tec )
		{
			m_hp = hp;
			m_atk = atk;
			m_def = def;
			m_tec = tec;

			// 非表示以外の状態で呼ばれていたら再セットする
			if( m_infoType       == CharaInfoType.StatusAll
			 || m_infoType       == CharaInfoType.StatusHP
			 || m_infoType       == CharaInfoType.StatusATK
			 || m_infoType       == CharaInfoType.StatusDEF
			 || m_infoType       == CharaInfoType.StatusTEC ) {
				// Re-applies the info type only when it shows a status, so the display picks up
				// the new values.
				SetInfoType( m_infoType );
			}

		}


		void SetButtonState( ButtonState _buttonState )
		{
			// Rows follow ButtonState order. CharaList and PartyEdit use button mode with
			// collision and the list setting; View uses tooltip mode without collision and the
			// basic setting.
			var settings = new ButtonStateRow<ButtonMode, bool, VisibleSetting>[]{
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>( ButtonMode.Button,  true, VisibleSetting.List ),
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>( ButtonMode.Button,  true, VisibleSetting.List ),
				new ButtonStateRow<ButtonMode, bool, VisibleSetting>( ButtonMode.ToolTip, false, VisibleSetting.Basic )
			};

			m_buttonState = _buttonState;
			// If the table and the enum differ in length, the state is stored but none of its
			// settings are applied.
			if( settings.Length != System.Enum.GetValues( typeof( ButtonState ) ).Length ) return;
			var setting = settings[(int)m_buttonState];
			touchMode = setting.touchMode;
			SetCollisionEnable( setting.collision );
			UpdateButtonState( ElementVisibleSettings.GetSetting( setting.visibleSettings ) );
		}

		public override void UpdateButtonState( ElementVisibleSettings _settings )
		{
			base.UpdateButtonState( _settings );

			// 各要素設定
			m_equip.Visible = false;
			m_equipType.Visible = false;
			m_expGauge.Visible = false;
			m_cardEmblems.Visible = false;
			m_expGauge.GetGaugeExp().SetGaugeVisible( false );

			switch( m_buttonState ) {
				case ButtonState.View:
					// 装備品見るのみ
					if( m_instanceData != null && m_instanceData.CharaId != CharaId.Invalid ) {
						m_expGauge.Visible = true;
						m_equip.Visible = true;
						m_equipType.Visible = true;
						m_cardEmblems.Visible = true;
					}
					break;

				case ButtonState.CharaList:
				case ButtonState.PartyEdit:

					// 所持していないカードであればツールチップを出す
					if( m_instanceData == null || m_instanceData.CharaId == CharaId.Invalid ) {
						// Without a valid owned character the thumbnail is made non-interactable
						// and gets the not-possessed alert.
						SetInteractable( false );
						AddAlert( ElementAlert.Alert.NotPossession );
					} else {
						m_expGauge.Visible = true;
						m_equip.Visible = true;
						m_equipType.Visible = true;
						m_cardEmblems.Visible = true;
						SetInteractable( true );
					}

					break;

				default:
					break;
			}

			// CharacterDataがnullだったら、何も表示しない
			if( m_instanceData == null || m_instanceData.CharaId == CharaId.Invalid ) {
				// Without valid instance data, the equipment, gauge and emblems stay hidden
				// whatever the state did.
				m_equip.Visible = false;
				m_expGauge.Visible = false;
				m_cardEmblems.Visible = false;
				m_expGauge.Visible = false;
			}
		}

		private void SetInfoType( CharaInfoType _infoType )
		{
		}
	}
}
