/*
 * Fills a TextMeshPro label with extra information about a character, weapon or fragments item.
 * Each Set*Info method hides the element for the None type and shows it otherwise, then passes the
 * string from the matching static Get* builder to SetText. The builders switch on the info type
 * and assemble lines in a StringBuilder from master strings and status helpers. In most cases the
 * last line ends without a newline. The Get*TypeName helpers map an info type to a display label
 * by indexing an array in enum order.
 */
using System.Text;
using UnityEngine;
using TMPro;

namespace Thumbnail {
	/// <summary>
	/// テキストエレメント
	/// </summary>
	[System.Serializable]
	public class ElementMoreText : ThumbnailElement {

		#region Serialize Fields

		[SerializeField]
		[Header("テキスト")]
		private TextMeshProUGUI m_text;

		#endregion // Serialize Fields

		//=====================================================

		public string text { 
			get { return m_text.text; }
			set {
				SetText(value);
			} }

		//=====================================================

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Initialize () {
			base.Initialize();
			// Clears the label so a reused thumbnail shows no old text.
			text = string.Empty;
		}

		//-----------------------------------------------------

		/// <summary>
		/// プロパティのReset
		/// </summary>
		private void Reset () {
			base.Reset();
			// Editor Reset wires the first child TextMeshProUGUI.
			m_text = GetComponentInChildren<TextMeshProUGUI>();
		}

		//-----------------------------------------------------

		/// <summary>
		/// 対象のテキストを表示
		/// </summary>
		public void SetText (string _text) {
			m_text.text = _text;
		}

		/// <summary>
		/// 表示するキャラ情報を決める
		/// </summary>
		public void SetCharaInfo (CharaInfoType _infoType, QmaCharacterInstanceData _newData, QmaCharacterInstanceData _oldData = null) {

			// Visibility is set first, but the text is still built and set for None, where it
			// comes out empty.
			if (_infoType == CharaInfoType.None) {
				Visible = false;
			} else {
				Visible = true;
			}

			SetText(GetCharaInfo(_infoType, _newData, _oldData));
		}

		/// <summary>
		/// 表示する武器情報を決める
		/// </summary>
		public void SetWeaponInfo (WeaponInfoType _infoType, QmaEnums.CharaId _defaultWeaponCharaId, QmaWeaponInstanceData _newData, QmaWeaponInstanceData _oldData = null) {

			if (_infoType == WeaponInfoType.None) {
				Visible = false;
			} else {
				Visible = true;
			}

			// Owned-weapon overload; _oldData, when given, is the comparison target for the status
			// and power text.
			SetText(GetWeaponInfo(_infoType, _defaultWeaponCharaId, _newData, _oldData));
		}

		/// <summary>
		/// 表示する武器情報を決める
		/// </summary>
		public void SetWeaponInfo (WeaponInfoType _infoType, QmaEnums.CharaId _defaultWeaponCharaId, QmaTableTypes.WeaponDetail _data) {

			if (_infoType == WeaponInfoType.None) {
				Visible = false;
			} else {
				Visible = true;
			}

			// Master-record overload, with no owned-instance data.
			SetText(GetWeaponInfo(_infoType, _defaultWeaponCharaId, _data));
		}

		/// <summary>
		/// 表示するフラグメンツ情報を決める
		/// </summary>
		public void SetFragmentsInfo (FragmentsInfoType _infoType, QmaFragmentsData _newData, QmaFragmentsData _oldData = null) {

			if (_infoType == FragmentsInfoType.None) {
				Visible = false;
			} else {
				Visible = true;
			}

			// Owned-fragments overload; _oldData lets Power and status lines show a difference.
			SetText(GetFragmentsInfoType(_infoType, _newData, _oldData));
		}

		/// <summary>
		/// 表示するフラグメンツ情報を決める
		/// </summary>
		/// <param name="_infoType"></param>
		/// <param name="_detail"></param>
		public void SetFragmentsInfo (FragmentsInfoType _infoType, QmaTableTypes.FragmentsDetail _detail) {
			if (_infoType == FragmentsInfoType.None) {
				Visible = false;
			} else {
				Visible = true;
			}

			// Master-record overload; for Power it yields an empty string.
			SetText(GetFragmentsInfoType(_infoType, _detail));
		}

		//=====================================================

		/// <summary>
		/// キャラ情報を取得
		/// </summary>
		public static string GetCharaInfo (CharaInfoType _infoType, QmaCharacterInstanceData _newData, QmaCharacterInstanceData _oldData = null){
			// The level prefix is fixed; the other formats come from the string master and are
			// used as string.Format patterns with the value at {0}. Example: Level 12 gives
			// "Lv12".
			string formatLevel   = "Lv{0}";
			string formatTP		 = Master.StringAccessor.Get("STATUS_POWER");
			string formatHP		 = Master.StringAccessor.Get("STATUS_HP");
			string formatAtk	 = Master.StringAccessor.Get("STATUS_ATK");
			string formatDef	 = Master.StringAccessor.Get("STATUS_DEF");
			string formatTec	 = Master.StringAccessor.Get("STATUS_TEC");

			var builder = new StringBuilder();
			switch (_infoType) {
				case CharaInfoType.None: {
					break;
				}
				case CharaInfoType.Power: {
					// AppendLine leaves a trailing newline for Power, unlike the single-status
					// cases below.
					builder.AppendLine(string.Format(formatTP, _newData.TotalPower));
					break;
				}
				// Five lines (level, HP, attack, defense, tec), with no newline after the last.
				case CharaInfoType.StatusAll: {
					builder.AppendLine(string.Format(formatLevel, _newData.Level));
					builder.AppendLine(string.Format(formatHP, _newData.HP));
					builder.AppendLine(string.Format(formatAtk, _newData.Atk));
					builder.AppendLine(string.Format(formatDef, _newData.Def));
					builder.Append(string.Format(formatTec, _newData.Tec));
					break;
				}
				case CharaInfoType.StatusHP: {
					builder.Append(string.Format(formatHP, _newData.HP));
					break;
				}
				case CharaInfoType.StatusATK: {
					builder.Append(string.Format(formatAtk, _newData.Atk));
					break;
				}
				case CharaInfoType.StatusDEF: {
					builder.Append(string.Format(formatDef, _newData.Def));
					break;
				}
				case CharaInfoType.StatusTEC: {
					builder.Append(string.Format(formatTec, _newData.Tec));
					break;
				}
				case CharaInfoType.WeaponEquippable: {
					builder.AppendLine(GetTitleRichText("装備可能"));
					// An invalid chara id in the master detail shows a placeholder instead of both
					// equip categories.
					if (_newData.MasterDetail.chara_id == QmaEnums.CharaId.Invalid) {
						builder.Append("----");
					} else {
						builder.AppendLine(Master.StringAccessor.GetEquipTypeName(_newData.MasterDetail.equip_category1));
						builder.Append(Master.StringAccessor.GetEquipTypeName(_newData.MasterDetail.equip_category2));
					}
					break;
				}
				case CharaInfoType.CharaType: {
					builder.AppendLine(GetTitleRichText("キャラタイプ"));
					// Here the instance's own CharaId is checked, while the feature id comes from
					// the master detail.
					if (_newData.CharaId == QmaEnums.CharaId.Invalid) {
						builder.Append("----");
					} else {
						builder.Append(Master.StringAccessor.GetCharaFeature(_newData.MasterDetail.feature_id));
					}
					break;
				}
			}

			return builder.ToString();
		}

		public static string GetCharaInfoTypeName (CharaInfoType _infoType) {

            var names = GetCharaInfoTypeNames();

            // If the label count differs from the number of enum values, an empty string is
            // returned instead of indexing.
            if (names.Length != System.Enum.GetValues(typeof(CharaInfoType)).Length) {
                return string.Empty;
            }

			// Assumes the enum values run 0, 1, 2 … in the same order as the labels.
			return names[(int)_infoType];
		}

        public static string[] GetCharaInfoTypeNames()
        {
			// Nine fixed labels, whereas the weapon and fragments lists come from the string
			// master.
			string[] names = new string[]{"イラスト", "全ステータス", "HP", "攻撃力", "防御力", "行動力", "装備可能武器", "魔導書", "キャラタイプ"};
			return names;
        }

		/// <summary>
		/// 武器情報を取得
		/// </summary>
		public static string GetWeaponInfo (WeaponInfoType _infoType, QmaEnums.CharaId _defaultWeaponCharaId, QmaWeaponInstanceData _newData, QmaWeaponInstanceData _oldData = null){
			var builder = new StringBuilder();
			switch (_infoType) {
				case WeaponInfoType.None: {
					break;
				}
				case WeaponInfoType.Power: {
					// Power is computed from the serial id through the response cache, not read
					// from the data object.
					uint power = ResponseCacheUtil.getWeaponTotalFullStatus(_newData.SerialId, _defaultWeaponCharaId);
					// With no comparison data, the same value is passed as both new and old.
					uint oldPower = power;
					if(_oldData != null) {
						oldPower = ResponseCacheUtil.getWeaponTotalFullStatus(_oldData.SerialId, _defaultWeaponCharaId);
					}
					builder.AppendLine(StringUtil.GetStatusRichText(Master.StringAccessor.GetStatusPowerFormat(), power, oldPower));
					break;
				}
				case WeaponInfoType.StatusAll: {
					// HP and attack only, each followed by a newline; _oldData may be null and is
					// passed on to the diff helper.
					builder.AppendLine(StringUtil.GetWeaponStatusDiffText(ResponseCacheUtil.Status.Hp, _defaultWeaponCharaId, _oldData, _newData));
					builder.AppendLine(StringUtil.GetWeaponStatusDiffText(ResponseCacheUtil.Status.Atk, _defaultWeaponCharaId, _oldData, _newData));
					break;
				}
				case WeaponInfoType.StatusHp: {
					builder.Append(StringUtil.GetWeaponStatusDiffText(ResponseCacheUtil.Status.Hp, _defaultWeaponCharaId, _oldData, _newData));
					break;
				}
				case WeaponInfoType.StatusAtk: {
					builder.Append(StringUtil.GetWeaponStatusDiffText(ResponseCacheUtil.Status.Atk, _defaultWeaponCharaId, _oldData, _newData));
					break;
				}
				
				case WeaponInfoType.Skill: {
					builder.AppendLine(GetTitleRichText(Master.StringAccessor.Get("THUMB_INFO_SKILL")));
					// Serial id 0 or an empty skill list shows the placeholder.
					if (_newData.SerialId == 0 || _newData.Skill.Count == 0) {
						builder.Append("----");
					} else {
						for(int i=0; i < _newData.Skill.Count; i++) {
							var skillDetail = Master.SkillAccessor.Find(_newData.Skill[i]);
							// Newline after every skill name except the last; for example, two
							// skills A and B give "A\nB".
							if(i == _newData.Skill.Count - 1) {
								builder.Append(skillDetail.name);
							} else {
								builder.AppendLine(skillDetail.name);
							}
						}
					}
					break;
				}
				
				case WeaponInfoType.Magic: {
					builder.AppendLine(GetTitleRichText(Master.StringAccessor.Get("THUMB_INFO_HISSATSU")));
					// weapon_id 0 in the detail record is shown as the placeholder.
					if (_newData.Detail.weapon_id == 0) {
						builder.Append("----");
					} else {
						builder.Append(GenerateHissatsuwazaName(_newData, _newData.Detail));
					}
					break;
				}
			}

			return builder.ToString();
		}


        /// <summary>
        /// 武器情報を取得
        /// </summary>
		public static string GetWeaponInfo (WeaponInfoType _infoType, QmaEnums.CharaId _defaultWeaponCharaId, QmaTableTypes.WeaponDetail _data){
			var builder = new StringBuilder();
			switch (_infoType) {
				case WeaponInfoType.None: {
					break;
				}
				case WeaponInfoType.StatusAll: {
					// For a master record HP is always shown as 0, and attack passes _data.atk as
					// both current and previous value, so no difference appears.
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Hp);
					builder.AppendLine(StringUtil.GetStatusRichText(format, 0, 0));

					format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Atk);
					builder.AppendLine(StringUtil.GetStatusRichText(format, _data.atk, _data.atk));
					break;
				}
				case WeaponInfoType.StatusHp: {
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Hp);
					builder.Append(StringUtil.GetStatusRichText(format, 0, 0));
					break;
				}
				case WeaponInfoType.StatusAtk: {
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Atk);
					builder.Append(StringUtil.GetStatusRichText(format, _data.atk, _data.atk));
					break;
				}
				
				// This overload has no skill data, so only the heading and placeholder are shown.
				case WeaponInfoType.Skill: {
						builder.AppendLine(GetTitleRichText(Master.StringAccessor.Get("THUMB_INFO_SKILL")));
					builder.Append("----");
					break;
				}
				
				case WeaponInfoType.Magic: {
					builder.AppendLine(GetTitleRichText(Master.StringAccessor.Get("THUMB_INFO_HISSATSU")));
					if (_data.weapon_id == 0) {
						builder.Append("----");
					} else {
						// Called with no instance data, only the master record.
						builder.Append(GenerateHissatsuwazaName(null, _data));
					}
					break;
				}
			}

			return builder.ToString();
		}

		public static string GetWeponInfoTypeName (WeaponInfoType _infoType) {

            var names = GetWeaponInfoTypeNames();

            // Same count guard as GetCharaInfoTypeName.
            if (names.Length != System.Enum.GetValues(typeof(WeaponInfoType)).Length) {
                return string.Empty;
            }

			return names[(int)_infoType];
		}
    
        public static string[] GetWeaponInfoTypeNames()
        {
			// Eight labels in WeaponInfoType order, fetched from the string master on every call.
			string[] names = new string[]{Master.StringAccessor.Get("THUMB_INFO_ILLUST"), Master.StringAccessor.Get("THUMB_INFO_ALL_STATUS"), Master.StringAccessor.Get("WORD_HP_JP"), Master.StringAccessor.Get("WORD_ATK_JP"), Master.StringAccessor.Get("WORD_DEF_JP"), Master.StringAccessor.Get("WORD_TEC_JP"), Master.StringAccessor.Get("THUMB_INFO_SKILL"), Master.StringAccessor.Get("THUMB_INFO_HISSATSU")};
			return names;
        }

		/// <summary>
		/// フラグメンツ情報を取得
		/// </summary>
		public static string GetFragmentsInfoType (FragmentsInfoType _infoType, QmaFragmentsData _newData, QmaFragmentsData _oldData = null){
			var builder = new StringBuilder();
			switch (_infoType) {
				case FragmentsInfoType.None: {
					break;
				}
				case FragmentsInfoType.Power: {
					// Full power comes from the response cache by serial id; without _oldData both
					// values are the same.
					uint power = ResponseCacheUtil.GetFragmentsFullPower(_newData.SerialId);
					uint oldPower = power;

					if (_oldData != null) { // 比較対象が存在する場合はそれを取得
						oldPower = ResponseCacheUtil.GetFragmentsFullPower(_oldData.SerialId);
					}
					builder.AppendLine(StringUtil.GetStatusRichText(Master.StringAccessor.GetStatusPowerFormat(), power, oldPower));
					break;
				}
				case FragmentsInfoType.StatusAll: {
					// Four lines (HP, attack, defense, tec); Mnd has its own case but is not part
					// of this view.
					builder.AppendLine(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Hp, _oldData, _newData));
					builder.AppendLine(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Atk, _oldData, _newData));
					builder.AppendLine(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Def, _oldData, _newData));
					builder.Append(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Tec, _oldData, _newData));
					break;
				}
				case FragmentsInfoType.StatusAtk: {
					builder.Append(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Atk, _oldData, _newData));
					break;
				}
				case FragmentsInfoType.StatusDef: {
					builder.Append(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Def, _oldData, _newData));
					break;
				}
				case FragmentsInfoType.StatusTec: {
					builder.Append(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Tec, _oldData, _newData));
					break;
				}
				case FragmentsInfoType.StatusMnd: {
					builder.Append(StringUtil.GetFragmentsStatusDiffText(ResponseCacheUtil.Status.Mnd, _oldData, _newData));
					break;
				}
				case FragmentsInfoType.Skill: {
					builder.AppendLine(GetTitleRichText(Master.StringAccessor.Get("THUMB_INFO_SKILL")));
					// Serial id 0 and an empty skill list both give the placeholder.
					if (_newData.SerialId == 0) {
						builder.Append("----");
					} else if (_newData.SkillDetails.Count == 0) {
						builder.Append("----");						
					} else {
						for(int i = 0; i < _newData.SkillDetails.Count; i++) {
							var skillDetail = Master.SkillAccessor.Find(_newData.SkillDetails[i]);
							if(i == _newData.SkillDetails.Count - 1) {
								builder.Append(skillDetail.name);
							} else {
								builder.AppendLine(skillDetail.name);
							}
						}
					}
					break;
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// フラグメンツ情報を取得 
		/// </summary>
		public static string GetFragmentsInfoType (FragmentsInfoType _infoType, QmaTableTypes.FragmentsDetail _data){
			var builder = new StringBuilder();
			switch (_infoType) {
				case FragmentsInfoType.None: {
					break;
				}
				case FragmentsInfoType.Power: {
					// No power is computed for a master record, so the result is empty.
					break;
				}
				case FragmentsInfoType.StatusAll: {
					// Minimum attack and defense are passed as both current and previous value,
					// each line ending in a newline.
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Atk);
					builder.AppendLine(StringUtil.GetStatusRichText(format, _data.min_atk, _data.min_atk));

					format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Def);
					builder.AppendLine(StringUtil.GetStatusRichText(format, _data.min_def, _data.min_def));
					break;
				}
				case FragmentsInfoType.StatusAtk: {
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Atk);
					builder.Append(StringUtil.GetStatusRichText(format, _data.min_atk, _data.min_atk));
					break;
				}
				case FragmentsInfoType.StatusDef: {
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Def);
					builder.Append(StringUtil.GetStatusRichText(format, _data.min_def, _data.min_def));
					break;
				}
				case FragmentsInfoType.StatusTec: {
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Tec);
					// Tec, and Mnd below, are always shown as 0 for a master record.
					builder.Append(StringUtil.GetStatusRichText(format, 0, 0));
					break;
				}
				case FragmentsInfoType.StatusMnd: {
					string format = Master.StringAccessor.GetStatusFormat(ResponseCacheUtil.Status.Mnd);
					builder.Append(StringUtil.GetStatusRichText(format, 0, 0));
					break;
				}
				case FragmentsInfoType.Skill: {
					builder.AppendLine(GetTitleRichText(Master.StringAccessor.Get("THUMB_INFO_SKILL")));
					// Skill ids come from the fragments master by fragments_id rather than from
					// the detail itself.
					System.Collections.Generic.List<uint> skillIdList = Master.FragmentsAccessor.GetSkillList(_data.fragments_id);
					if (skillIdList.Count == 0) {
						builder.Append("----");
					} else {
						for (int i = 0; i < skillIdList.Count; i++) {
							var skillDetail = Master.SkillAccessor.Find(skillIdList[i]);
							builder.Append(skillDetail.name);
							// Newline only between names, none after the last.
							if(i < skillIdList.Count -1){
								builder.AppendLine();
							}
						}
					}
					break;
				}
			}

			return builder.ToString();
		}

		public static string GetFragmentsInfoTypeName (FragmentsInfoType _infoType) {

            var names = GetFragmentsInfoTypeNames();

            // Same count guard as GetCharaInfoTypeName.
            if (names.Length != System.Enum.GetValues(typeof(FragmentsInfoType)).Length) {
                return string.Empty;
            }

			return names[(int)_infoType];
		}
    
        public static string[] GetFragmentsInfoTypeNames()
        {
			// Eight labels in FragmentsInfoType order, fetched from the string master on every
			// call.
			string[] names = new string[]{Master.StringAccessor.Get("THUMB_INFO_ILLUST"), Master.StringAccessor.Get("THUMB_INFO_ALL_STATUS"), Master.StringAccessor.Get("WORD_HP_JP"), Master.StringAccessor.Get("WORD_ATK_JP"), Master.StringAccessor.Get("WORD_DEF_JP"), Master.StringAccessor.Get("WORD_TEC_JP"), Master.StringAccessor.Get("THUMB_INFO_SKILL"), Master.StringAccessor.Get("THUMB_INFO_EVENT")};
			return names;
        }

		//-----------------------------------------------------

		/// <summary>
		/// タイトルのリッチテキストを取得して返す
		/// </summary>
		private static string GetTitleRichText (string _title) {
			// Puts the title inside a size tag of 36, so the heading line renders larger than the
			// value lines below it.
			return string.Format("<size={0}><{1}></size>", 36, _title);
		}

		private static string GenerateHissatsuwazaName(QmaWeaponInstanceData _userData, QmaTableTypes.WeaponDetail _detailData)
		{
			return "キャラデータのスキルIDから取得してくだち";
		}
	}
}
