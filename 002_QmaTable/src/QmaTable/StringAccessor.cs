/*
 * Holds the string table and turns labels into display text for the rest of the code. After the
 * rows are deserialized, LoadExtension copies them into a label-to-text dictionary; Get reads that
 * dictionary and returns an empty string for unknown labels, and GetFormat fills placeholders in
 * the text Get returns. The remaining helpers map game enums to fixed label names and return Get's
 * result, some through this instance and some through Master.StringAccessor. The shared instance
 * comes either from GetInstance, which loads the asset lazily, or from Load, which installs a
 * given object; both run LoadExtension, and Get finds nothing until it has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QmaTable
{

    /// <summary>
    /// 文字列テーブルアクセッサ.
    /// </summary>
    public class StringAccessor : AccessorBase
    {

        /// <summary>
        /// Deserialized rows; Find scans this list directly, while Get goes through dic.
        /// </summary>
        [SerializeField]
        protected List<QmaTableTypes.StringDetail> detailList = new List<QmaTableTypes.StringDetail>();
        /// <summary>
        /// Not serialized, so after deserialization it is empty until LoadExtension fills it from
        /// detailList.
        /// </summary>
        private Dictionary<string, string> dic = new Dictionary<string, string>();


        private static StringAccessor instance = null;

        private StringAccessor()
        {
        }

        public static StringAccessor GetInstance()
        {
            if (instance == null)
            {
                // On a null result instance stays null and the next call retries the load.
                instance = AssetBundleManager.CreateResource<StringAccessor>("table", "Assets/Bundle/Table/ms_string.asset");

                if (instance != null)
                {
                    // Must run before Get is used, because Get reads only the dictionary built
                    // here.
                    instance.LoadExtension();
                }
            }

            return instance;
        }

        public static void Unload()
        {
            if (instance != null)
            {
                instance.UnloadExtension();
            }

            instance = null;
        }

        /// <summary>
        /// 検索.
        /// </summary>
        /// <returns>The find.</returns>
        /// <param name="_label">ラベル.</param>
        public QmaTableTypes.StringDetail Find(string _label)
        {
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                var detail = this.detailList[i];
                // Returns the whole row for the first matching label, and a new default detail on
                // a miss; unlike Get, it does not pass the text through
                // StringUtil.QMCRichTextParse.
                if (detail.label == _label)
                {
                    return detail;
                }
            }
            return new QmaTableTypes.StringDetail();
        }
        /// <summary>
        /// 面倒なので中身だけ入れ替えてベット。
        /// </summary>
        /// <param name="scriptable">Scriptable.</param>
        public static void Load(StringAccessor scriptable)
        {
            // Replaces whatever instance was held before without calling UnloadExtension on it,
            // then rebuilds the dictionary from the given object's rows.
            instance = scriptable;
            instance.LoadExtension();
        }

        public override void LoadExtension()
        {

            // Clearing first lets LoadExtension run more than once on the same object without Add
            // failing on labels that are already present.
            dic.Clear();
            for (int i = 0; i < this.detailList.Count; ++i)
            {
                // Dictionary.Add throws on a duplicate or null label, so every label in the table
                // must be unique and non-null for the load to finish.
                dic.Add(this.detailList[i].label, this.detailList[i].str);
            }


        }

        public string Get(string _label)
        {
            string buf = string.Empty;
            // An unknown label returns string.Empty; a null label makes ContainsKey throw
            // ArgumentNullException.
            if (dic.ContainsKey(_label))
            {
                // The stored text goes through StringUtil.QMCRichTextParse, so callers get that
                // method's output rather than the raw row text.
                return StringUtil.QMCRichTextParse(dic[_label]);
            }
            return buf;
        }
        public string GetFormat(string label, params object[] args)
        {
            try
            {
                // If Get returns "{0} pts" and args holds 5, the result is "5 pts"; an unknown
                // label formats the empty string, which gives "".
                return string.Format(Get(label), args);
            }
            catch
            {

            }
            // Reached only when string.Format throws, for example with a placeholder index beyond
            // args; every exception is swallowed and an empty string is returned.
            return string.Empty;

        }
        /// <summary>
        /// Gets the name of the chara feature.
        /// </summary>
        /// <returns>The chara feature.</returns>
        /// <param name="_featureId">F identifier.</param>
        public string GetCharaFeature(QmaEnums.CharaFeature _featureId)
        {
            string label = string.Empty;
            // Each feature value maps to one fixed label; any value not listed takes the default
            // branch and returns an empty string.
            switch (_featureId)
            {
                case QmaEnums.CharaFeature.Attack:
                    label = this.Get("CHARA_FEATURE_ATTACK");
                    break;
                case QmaEnums.CharaFeature.Defence:
                    label = this.Get("CHARA_FEATURE_DEFENCE");
                    break;
                case QmaEnums.CharaFeature.Heel:
                    label = this.Get("CHARA_FEATURE_HEEL");
                    break;
                case QmaEnums.CharaFeature.Technique:
                    label = this.Get("CHARA_FEATURE_TECHNIQUE");
                    break;
                case QmaEnums.CharaFeature.Toughness:
                    label = this.Get("CHARA_FEATURE_TOUGHNESS");
                    break;
                default:

                    break;
            }
            return label;
        }

        public string GetGenreNameJp(QmaEnums.QuizGenre _genre)
        {
            // Starts from the GENRE_NONE text, so Nongenre and any genre not listed return that
            // text rather than an empty string.
            string label = this.Get("GENRE_NONE");

            switch (_genre)
            {
                // Nongenre deliberately keeps the GENRE_NONE text set before the switch.
                case QmaEnums.QuizGenre.Nongenre:

                    break;

                #region Anime
                case QmaEnums.QuizGenre.Anime:
                    label = this.Get("GENRE_ANIME");
                    break;
                #endregion

                #region Bunkei
                case QmaEnums.QuizGenre.Bunkei:
                    label = this.Get("GENRE_BUNKEI");
                    break;
                #endregion

                #region Geinou
                case QmaEnums.QuizGenre.Geinou:
                    label = this.Get("GENRE_GEINOU");
                    break;
                #endregion

                #region Lifestyle
                case QmaEnums.QuizGenre.Lifestyle:
                    label = this.Get("GENRE_LIFESTYLE");
                    break;
                #endregion

                #region Rikei
                case QmaEnums.QuizGenre.Rikei:
                    label = this.Get("GENRE_RIKEI");
                    break;
                #endregion

                #region Shakai
                case QmaEnums.QuizGenre.Shakai:
                    label = this.Get("GENRE_SHAKAI");
                    break;
                #endregion

                #region Sports
                case QmaEnums.QuizGenre.Sports:
                    label = this.Get("GENRE_SPORTS");
                    break;
                #endregion
            }

            return label;
        }
        /// <summary>
        /// クイズタイプの取得.
        /// </summary>
        /// <returns>The quiz type name jp.</returns>
        /// <param name="_type">クイズタイプ.</param>
        public string GetQuizTypeNameJp(QmaEnums.QuizType _type)
        {
            // Each listed quiz type returns its label text directly; an unlisted value falls
            // through to the empty string at the end.
            switch (_type)
            {
                #region OX
                case QmaEnums.QuizType.Ox:
                    return this.Get("WORD_QUIZ_TYPE_OX");
                #endregion

                #region 4択
                case QmaEnums.QuizType.Yontaku:
                    return this.Get("WORD_QUIZ_TYPE_4TAKU");
                #endregion

                #region 連想
                case QmaEnums.QuizType.Rensou:
                    return this.Get("WORD_QUIZ_TYPE_RENSOU");
                #endregion

                #region 並び替え
                case QmaEnums.QuizType.Narabekae:
                    return this.Get("WORD_QUIZ_TYPE_NARABEKAE");
                #endregion

                #region 順番当て
                case QmaEnums.QuizType.Junbanate:
                    return this.Get("WORD_QUIZ_TYPE_JUNBANATE");
                #endregion

                #region センムスビ
                case QmaEnums.QuizType.Senmusubi:
                    return this.Get("WORD_QUIZ_TYPE_SENMUSUBI");
                #endregion

                #region スロット
                case QmaEnums.QuizType.Slot:
                    return this.Get("WORD_QUIZ_TYPE_SLOT");
                #endregion

                #region もじぱねる
                case QmaEnums.QuizType.Mojipanel:
                    return this.Get("WORD_QUIZ_TYPE_MOJIPANEL");
                #endregion

                #region ちょうたつ
                case QmaEnums.QuizType.Choutatou:
                    return this.Get("WORD_QUIZ_TYPE_CHOTATOU");
                    #endregion
            }
            return string.Empty;
        }
        public string GetEquipTypeName(QmaEnums.EquipType _equipType)
        {
            // Stays empty for equip types that have no case, as the default branch does not assign
            // it.
            string label = string.Empty;

            switch (_equipType)
            {
                #region AX
                case QmaEnums.EquipType.Ax:
                    label = this.Get("WEAPON_EQUIP_TYPE_AX");
                    break;
                #endregion

                #region Bow
                case QmaEnums.EquipType.Bow:
                    label = this.Get("WEAPON_EQUIP_TYPE_BOW");
                    break;
                #endregion

                #region Club
                case QmaEnums.EquipType.Club:
                    label = this.Get("WEAPON_EQUIP_TYPE_CLUB");
                    break;
                #endregion

                #region Pick
                case QmaEnums.EquipType.Pick:
                    label = this.Get("WEAPON_EQUIP_TYPE_PICK");
                    break;
                #endregion

                #region Rod
                case QmaEnums.EquipType.Rod:
                    label = this.Get("WEAPON_EQUIP_TYPE_ROD");
                    break;
                #endregion

                #region ShortSword
                case QmaEnums.EquipType.ShortSword:
                    label = this.Get("WEAPON_EQUIP_TYPE_SHORT_SWORD");
                    break;
                #endregion

                #region Spear
                case QmaEnums.EquipType.Spear:
                    label = this.Get("WEAPON_EQUIP_TYPE_SPEAR");
                    break;
                #endregion

                #region Sword
                case QmaEnums.EquipType.Sword:
                    label = this.Get("WEAPON_EQUIP_TYPE_SWORD");
                    break;
                #endregion
                default:

                    break;
            }

            return label;
        }

        public string GetEmblemName(QmaEnums.Emblem _type)
        {
            string label = string.Empty;

            // Unlike the equip helper, Emblem.None has its own label; only values outside the
            // listed four return an empty string.
            switch (_type)
            {
                #region None
                case QmaEnums.Emblem.None:
                    label = this.Get("EMBLEM_NONE");
                    break;
                #endregion

                #region Red
                case QmaEnums.Emblem.Red:
                    label = this.Get("EMBLEM_RED");
                    break;
                #endregion

                #region Blue
                case QmaEnums.Emblem.Blue:
                    label = this.Get("EMBLEM_BLUE");
                    break;
                #endregion

                #region Green
                case QmaEnums.Emblem.Green:
                    label = this.Get("EMBLEM_GREEN");
                    break;
                #endregion

                default:

                    break;
            }

            return label;
        }

        public string GetStatusName(ResponseCacheUtil.Status _status)
        {
            // Reads through Master.StringAccessor instead of this instance; any status not listed
            // returns an empty string.
            switch (_status)
            {
                case ResponseCacheUtil.Status.Tec:
                    return Master.StringAccessor.Get(@"WORD_TEC_JP");

                case ResponseCacheUtil.Status.Atk:
                    return Master.StringAccessor.Get(@"WORD_ATK_JP");

                case ResponseCacheUtil.Status.Def:
                    return Master.StringAccessor.Get(@"WORD_DEF_JP");

                case ResponseCacheUtil.Status.Hp:
                    return Master.StringAccessor.Get(@"WORD_HP_JP");

                case ResponseCacheUtil.Status.Mnd:
                    return Master.StringAccessor.Get(@"WORD_MND_JP");
            }

            return string.Empty;
        }
        public string GetStatusFormat(ResponseCacheUtil.Status _status)
        {
            // Starts as "{0}", so a status not listed returns a format that passes its argument
            // through unchanged: string.Format("{0}", 12) gives "12".
            string label = "{0}";

            switch (_status)
            {
                case ResponseCacheUtil.Status.Tec:
                    label = Master.StringAccessor.Get(@"STATUS_TEC");
                    break;

                case ResponseCacheUtil.Status.Atk:
                    label = Master.StringAccessor.Get(@"STATUS_ATK");
                    break;

                case ResponseCacheUtil.Status.Def:
                    label = Master.StringAccessor.Get(@"STATUS_DEF");
                    break;

                case ResponseCacheUtil.Status.Hp:
                    label = Master.StringAccessor.Get(@"STATUS_HP");
                    break;

                case ResponseCacheUtil.Status.Mnd:
                    label = Master.StringAccessor.Get(@"STATUS_MND");
                    break;
            }

            return label;
        }
        public string GetStatusPowerFormat()
        {
            // Returns the STATUS_POWER text, read through Master.StringAccessor.
            return Master.StringAccessor.Get(@"STATUS_POWER");
        }
        public string GetLockedByTutorialStep(QmaEnums.TutorialStep step)
        {
            // Only the three dungeon-clear steps and End have lock messages; every other step
            // returns an empty string.
            switch (step)
            {
                case QmaEnums.TutorialStep.ClearDungeon1:
                    return Master.StringAccessor.Get(@"TUTORIAL_LOCKED_BY_DUNGEON1");

                case QmaEnums.TutorialStep.ClearDungeon2:
                    return Master.StringAccessor.Get(@"TUTORIAL_LOCKED_BY_DUNGEON2");

                case QmaEnums.TutorialStep.ClearDungeon3:
                    return Master.StringAccessor.Get(@"TUTORIAL_LOCKED_BY_DUNGEON3");

                case QmaEnums.TutorialStep.End:
                    return Master.StringAccessor.Get(@"TUTORIAL_LOCKED_BY_FRESHMAN_CHALLANGE");
            }
            return string.Empty;
        }
        public string GetRarity(QmaEnums.Rarity rare)
        {
            switch (rare)
            {
                // Normal shares the default branch, so any rarity not listed also gets the N text,
                // and the method never returns an empty string from the switch itself.
                case QmaEnums.Rarity.Normal:
                default:
                    return Master.StringAccessor.Get(@"FRAGMENTS_RARITY_N");

                case QmaEnums.Rarity.Rare:
                    return Master.StringAccessor.Get(@"FRAGMENTS_RARITY_R");

                case QmaEnums.Rarity.SuperRare:
                    return Master.StringAccessor.Get(@"FRAGMENTS_RARITY_SR");

                case QmaEnums.Rarity.SuperSuperRare:
                    return Master.StringAccessor.Get(@"FRAGMENTS_RARITY_SSR");

                case QmaEnums.Rarity.UltimateRare:
                    return Master.StringAccessor.Get(@"FRAGMENTS_RARITY_UR");
            }
        }
        /// <summary>
        /// 難易度文字列返す.
        /// </summary>
        /// <returns>The difficulty.</returns>
        /// <param name="_difficulty">Difficulty.</param>
        public string GetDifficulty(QmaEnums.DungeonDifficulty _difficulty)
        {
            switch (_difficulty)
            {
                // Normal and any value not listed share the default branch, so both return the
                // normal-difficulty text.
                case QmaEnums.DungeonDifficulty.Normal:
                default:
                    return Master.StringAccessor.Get(@"DUNGEON_DIFFICULTY_NORMAL");

                case QmaEnums.DungeonDifficulty.Hard:
                    return Master.StringAccessor.Get(@"DUNGEON_DIFFICULTY_HARD");

                case QmaEnums.DungeonDifficulty.Extreme:
                    return Master.StringAccessor.Get(@"DUNGEON_DIFFICULTY_EXTREME");
            }
        }
    }
}
