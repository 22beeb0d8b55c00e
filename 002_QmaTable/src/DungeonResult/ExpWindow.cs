/*
 * Builds and plays the experience part of the dungeon result screen. Init removes panels left from
 * an earlier run, clones one ExpCharaPanel per entry under the panel root, and fills each clone.
 * The local user's character gets its before and after data plus fragments. Other members only get
 * their after state. For the local user, Init also collects the character skill entries unlocked
 * by the levels gained. Init has to finish before CoPlayExp animates every panel's gauge together
 * and before CoPlayLevelUpBonus lists the collected entries in a dialog.
 */
using System.Collections;
using System.Collections.Generic;
using static ObjNullChecker;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DungeonResult
{
	/**
	 * 
	 * 経験値画面
	 * 
	 */
	public class ExpWindow: MonoBehaviour
	{
		//
		// クラス定数
		//

		// 経験値ゲージ 1段階分の速度
		private const float 		GAUGE_EXTEND_TIME_ONE	= 0.3f;
		// 経験値ゲージ 全体の速度
		private const float 		GAUGE_EXTEND_TIME_ALL	= 1.5f;

		// 
		// フィールド
		//

		[ SerializeField, NotNull ] [ Header( "GameObjects" ) ]
		private TextMeshProUGUI 			m_textGetExp		= null;
		[ SerializeField, NotNull ]
		private RectTransform 				m_transformCharaPanelRoot	= null;

		[ SerializeField, NotNull ]
		private ExpCharaPanel 				m_objSrcExpCharaPanel		= null;
		
		/// <summary>
		/// Character experience gained, set by Init. It decides whether CoPlayExp plays the gauge
		/// sound, and it is the value CoPlayExpNum counts down from.
		/// </summary>
		private uint 						m_addExp			= 0u;
		
		private uint 						m_gaugeExtendCount	= 0u;
		private float 						m_gaugeExtendTimeAll= 0.0f;

		/// <summary>
		/// Read by the cancel callback in CoPlayExpNum. SetSkip changes it and also passes the flag
		/// to every panel.
		/// </summary>
		bool m_bSkip = false;
		
		private List< ExpCharaPanel > 		m_charaPanels	= new List<ExpCharaPanel>();

		private ExpCharaPanel.OnLevelUpEvent m_onLevelUpEvent = new ExpCharaPanel.OnLevelUpEvent();
		public ExpCharaPanel.OnLevelUpEvent OnLevelUp{ get{ return m_onLevelUpEvent; } }

		/// <summary>
		/// Level bonus entries that Init collects for the local user's character, in the order the
		/// skill master returns them. CoPlayLevelUpBonus reads them.
		/// </summary>
		List< QmaTableTypes.CharacterSkillDetail > m_charaSkillDetailList = new List<QmaTableTypes.CharacterSkillDetail>();

		//================================================================================
		// メソッド( 非Mono )
		//================================================================================
		
		public IEnumerator Init(
			uint                     userId_own,
			List< BattleMemberStatus > member, 
			List< QmaCharacterInstanceData > charaDatasBeforeResult,
			List< QmaCharacterInstanceData > charaDatasAfterResult,
			List< QmaFragmentsData > fragmentsDatasBeforeResult,
			uint addExpChara,
			uint addExpFragments
		) {
			m_bSkip = false;
			
			ClearAllCharaPanels();
			
			m_charaPanels.Clear();


			bPlaySeLevelUpIdx = false;
			
			// The loop runs to the count of the before list, but member and the after list are
			// read with the same index. All three lists must line up slot by slot and be at least
			// that long.
			for( int i = 0; i < charaDatasBeforeResult.Count; ++i ) {
				BattleMemberStatus 					status				= member[ i ];
				QmaCharacterInstanceData	charaDataBefore	= charaDatasBeforeResult[ i ];
				QmaCharacterInstanceData	charaDataAfter	= charaDatasAfterResult[ i ];
				
				// The template is switched off in Awake, so each clone has to be switched on.
				// Passing false to SetParent keeps the clone's local layout relative to the root.
				GameObject panel = Instantiate( m_objSrcExpCharaPanel.gameObject );
				panel.SetActive( true );
				panel.transform.SetParent( m_transformCharaPanelRoot, false );
				
				var charaPanel = panel.GetComponent< ExpCharaPanel >();
				
				
				if( status.idUser == userId_own ) {
					yield return charaPanel.Init(
						charaDataBefore,
						charaDataAfter,
						fragmentsDatasBeforeResult,
						addExpChara,
						addExpFragments
					);

					uint before = ResponseCacheUtil.GetCharaLvFromExpWithCap( charaDataBefore.Exp );
					uint after  = ResponseCacheUtil.GetCharaLvFromExpWithCap(  charaDataAfter.Exp );

					// Levels come from experience with the cap applied. A skill entry is kept when
					// its level is above the old level and no higher than the new one. For
					// example, going from level 3 to level 5 keeps entries at levels 4 and 5, but
					// not 3.
					uint upLv  = after-before;
					if( upLv > 0 ){
						var skillList = Master.CharacterSkillAccessor.Find(charaDataBefore.CharaId);
						foreach( var characSkill in skillList  )
						{
							if( characSkill.level > before && characSkill.level <= after ){
								m_charaSkillDetailList.Add( characSkill );
							}
						}
					}
				}
				else {
					yield return charaPanel.InitNoSerial( charaDataAfter, status.fragments );
				}
				
				m_charaPanels.Add( charaPanel );
			}
			

			m_gaugeExtendTimeAll = GAUGE_EXTEND_TIME_ONE * m_gaugeExtendCount;

			
			// The label shows the whole character gain straight away.
			m_addExp = addExpChara;
			SetExp( m_addExp );
		}

		public IEnumerator CoPlayExp()
		{
			List< Coroutine > coroutines = new List<Coroutine>();
			
			// The sound starts only when something was gained, which matches the same check before
			// StopSe below.
			if( m_addExp > 0 ) {
				SoundPlayer.PlaySe( "SD_RS_GAUGE_UP1" );
			}

			// Every panel starts at once with the same total duration and its own index. Waiting
			// on each coroutine in turn ends only when the slowest one has finished.
			for( int i = 0; i < m_charaPanels.Count; ++i ) {
				coroutines.Add( StartCoroutine( m_charaPanels[ i ].CoPlayExp( GAUGE_EXTEND_TIME_ALL, i ) ) );
			}
			

			for( int i = 0; i < coroutines.Count; ++i ) {
				yield return coroutines[ i ];
			}
			
			
			if( m_addExp > 0 )
			{
				SoundPlayer.StopSe( "SD_RS_GAUGE_UP1", 0f );
			}
			
			yield return null;
		}

		/// <summary>
		/// Turns a value into display text. Null gives an empty string. A string starting with an
		/// apostrophe is used, without the apostrophe, as a key into the string master, and other
		/// strings are returned unchanged. EquipType and CharaFeature values become their master
		/// names. The checks compare exact runtime types, so any other type gives an empty string.
		/// </summary>
		public static string cnv( object o )
		{
			if( o == null ) {
				return string.Empty;
			}

			if( o.GetType() == typeof( string ) ) {
				string str = o as string;
				if( str.Length == 0 ) {
					return str;
				}
				if( str[ 0 ] == '\'' ) {
					return Master.StringAccessor.Find( str.Substring( 1 ) ).str;
				}
				return str;
			}

			if( o.GetType() == typeof( QmaEnums.EquipType ) ) {
				return Master.StringAccessor.GetEquipTypeName( (QmaEnums.EquipType)o );
			}

			if( o.GetType() == typeof( QmaEnums.CharaFeature ) ) {
				return Master.StringAccessor.GetCharaFeature( (QmaEnums.CharaFeature)o );
			}

			return string.Empty;
		}

		
		public IEnumerator CoPlayLevelUpBonus(){
			if( m_charaSkillDetailList.Count > 0)
			{
				bool bOK = false;
				string str = "LevelUp Bonus" + "\n";
				QmaEnums.CharaId addCharFirst = QmaEnums.CharaId.Invalid;
				foreach( var detail in m_charaSkillDetailList ){
					str += "\n";
					// A character's name is written only when chara_id differs from the previous
					// entry. Back-to-back entries for the same character therefore share one
					// heading.
					if( detail.chara_id != addCharFirst ){
						var chara = Master.CharacterAccessor.Find( detail.chara_id );
						str += chara.name + "\n";
						addCharFirst = detail.chara_id;
					}

					string bonusName = string.Empty;
					// Stat bonuses show a looked-up label followed by "+bonus". AddSkill treats
					// bonus as a skill id, and Stone formats bonus into a master template. A
					// category not listed adds nothing after the blank line.
					switch( detail.category ){
						case QmaEnums.LevelBonusType.UpHp:           bonusName = $"{cnv("'WORD_HP_JP" )}+{detail.bonus}"; break;
						case QmaEnums.LevelBonusType.UpAtk:          bonusName = $"{cnv("'WORD_ATK_JP")}+{detail.bonus}"; break;
						case QmaEnums.LevelBonusType.UpDef:          bonusName = $"{cnv("'WORD_DEF_JP")}+{detail.bonus}"; break;
						case QmaEnums.LevelBonusType.UpTec:          bonusName = $"{cnv("'WORD_TEC_JP")}+{detail.bonus}"; break;
						case QmaEnums.LevelBonusType.UpMnd:          bonusName = $"{cnv("'WORD_MND_JP")}+{detail.bonus}"; break;
						case QmaEnums.LevelBonusType.AddSkill:       bonusName = Master.SkillAccessor.Find( detail.bonus ).name; break;
						case QmaEnums.LevelBonusType.SkillLevelUp:   bonusName = "(仮)スキルアップ"; break;
						case QmaEnums.LevelBonusType.Stone:          bonusName = string.Format( cnv("'RECEPTION_RECEIVE_STONE"), detail.bonus ); break;
						case QmaEnums.LevelBonusType.FragmentsSlot:  bonusName = "フラグメンツスロット解放(仮)"; break;
					}
					str += bonusName;
				}

				var dialog = Dialog.CreateWithoutCanvas();
				dialog.SetMessage( str );
				// The button callback sets the captured bOK. WaitWhile checks it once a frame
				// until the button is pressed.
				dialog.AddButton( Master.StringAccessor.Get("DIALOG_OK"), () => { bOK = true; }, true);
				yield return new WaitWhile( ()=> !bOK );
			}
			yield return null;
		}
		
		
		public void SetSkip( bool bSkip ) {
			m_bSkip = bSkip;

			for( int i = 0; i < m_charaPanels.Count; ++i ) {
				m_charaPanels[ i ].SetSkip( bSkip );
			}
		}
		
		
		//================================================================================
		// メソッド( private )
		//================================================================================
				
		//--------------------------------------------------------------------------------
		//｜Unity イベント(Mono動作関数)
		//--------------------------------------------------------------------------------

		private void Awake()
		{
			m_objSrcExpCharaPanel.gameObject.SetActive( false );
		}

		private void ClearAllCharaPanels()
		{
			// Removes clones from earlier runs but keeps the template if it sits under the root.
			// Destroy only takes effect at the end of the frame, so it is fine to do it while
			// looping over the children.
			foreach( Transform transformPanel in m_transformCharaPanelRoot )
			{
				if( m_objSrcExpCharaPanel.transform == transformPanel )
				{
					continue;
				}

				Destroy( transformPanel.gameObject );
			}
		}

		private void SetExp( uint exp )
		{
			m_textGetExp.text = exp.ToString();
		}
		
		private IEnumerator CoPlayExpNum( float countTime )
		{
			// A straight line from m_addExp at time 0 down to 0 at countTime. For example, 300
			// over 1.5 s shows 150 at 0.75 s; casting to uint drops the fraction.
			AnimationCurve curve = AnimationCurve.Linear( 0.0f, m_addExp, countTime, 0.0f );

			yield return Utils.CoWaitTime(
				countTime,
				// 経過時間に合わせて経験値を表示する
				( float elapsedTime ) =>
				{
					SetExp( (uint)curve.Evaluate( elapsedTime ) );
				},
				() => { return m_bSkip; }
			);
		}

		/// <summary>
		/// Static, so the value is shared by every instance; Init resets it to false.
		/// </summary>
		static public bool bPlaySeLevelUpIdx = false;
	}
}
