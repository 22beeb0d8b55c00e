/*
 * Shows the floating damage text for a player's hit. Show, or the Create overload that takes info,
 * hands an ElementInfo to the info setter. That setter pushes the damage and then each bonus and
 * flag through the protected setters, and ShiftPosition then jitters the placement. The numeric
 * bonuses write their label text and fire their named trigger only when the amount shown is
 * nonzero, while the three flags always pass their value to ReflectTrigger. Show also reactivates
 * the object, re-parents it, resets its scale and stores the finish callback; the Create overload
 * with info only sets info and offset on the object the base Create returns.
 */
using TMPro;
using UnityEngine;

namespace GameEffects
{
    /// <summary>
    /// プレイヤー用フライトテキスト
    /// </summary>
    public class GameFlyTextPlayer : GameFlyTextBase
    {
        #region 要素
        /// <summary>
        /// Carries one hit's result into the info setter; amounts are unsigned, and a bonus of 0
        /// leaves its label and trigger untouched.
        /// </summary>
        public class ElementInfo
        {
            public uint damage { get; set; }            // ダメージ
            public bool critical { get; set; }          // 急所
            public uint skillBonus { get; set; }        // スキルの補正値
            public uint weakBonus { get; set; }         // 弱点補正値
            public uint chargeBonus { get; set; }       // ダメージチャージ補正値
            public uint earlyBonus { get; set; }        // 早解きボーナス補正値
            public bool reflection { get; set; }        // ダメージ・キャンセル
            public bool defPenetration { get; set; }    // ガードブレイク
            public bool nice { get; set; }              // ナイス

            /// <summary>
            /// Resets every field to zero or false, so one info object can be reused for another
            /// hit without stale bonuses or flags showing.
            /// </summary>
            public void Clear()
            {
                damage = 0;
                critical = false;
                skillBonus = 0;
                weakBonus = 0;
                chargeBonus = 0;
                earlyBonus = 0;
                reflection = false;
                defPenetration = false;
                nice = false;
            }

            /// <summary>
            /// Calls to this are compiled only when DEBUG or DEBUG_GAME_LOGGER is defined,
            /// otherwise the call sites are removed, and DebuggerHidden keeps the debugger from
            /// stepping into it.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("DEBUG_GAME_LOGGER")]
            public void Log()
            {
                var builder = new System.Text.StringBuilder();
                builder.AppendFormat("damage : {0}\n", damage)
                    .AppendFormat("critical : {0}\n", critical)
                    .AppendFormat("skillBonus : {0}\n", skillBonus)
                    .AppendFormat("weakBonus : {0}\n", weakBonus)
                    .AppendFormat("chargeBonus : {0}\n", chargeBonus)
                    .AppendFormat("earlyBonus : {0}\n", earlyBonus)
                    .AppendFormat("reflection : {0}\n", reflection)
                    .AppendFormat("defPenetration : {0}\n", defPenetration)
                    .AppendFormat("nice : {0}", nice);
            }
        }
        #endregion // 要素
        #region 定数
        /// <summary>  リソースパス  </summary>
        private const string PrefabPath = "SceneData/GamePlay/FlyText_damage/FlyText_Player.prefab";
        #endregion // 定数
        #region 変数
        /// <summary>
        /// Label objects the bonus setters write into; the setters use them with no null check, so
        /// they must be assigned on the prefab.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _textWeak;         // 弱点文言
        [SerializeField] private TextMeshProUGUI _textCharge;       // チャージ文言
        [SerializeField] private TextMeshProUGUI _textEarlyBonus;   // 早解きボーナス文言
        [SerializeField] private TextMeshProUGUI _textReflection;   // ダメージ・キャンセル文言
        [SerializeField] private TextMeshProUGUI _textDefPenetration;   // 防御力貫通文言
        [SerializeField] private TextMeshProUGUI _textNice;         // ナイス文言
        private ElementInfo _info;                                  // 要素情報
        #endregion // 変数
        #region プロパティ
        /// <summary>  弱点補正  </summary>
        protected uint weakBonus
        {
            set
            {
                // The offset is the amount above BattleEmblemBonus.EmblemBonusBase in tenths,
                // shown as a percent; a value equal to the base gives 0 and changes nothing.
                float bonus = (value - BattleEmblemBonus.EmblemBonusBase) / 10f;
                if (bonus != 0)
                {
                    _textWeak.text = string.Format("紋章ボーナス +{0}%", bonus);
                    ReflectTrigger("weak", value);
                }
            }
        }
        /// <summary>  ダメージチャージ 補正  </summary>
        protected uint chargeBonus
        {
            set
            {
                // The value is in tenths: 25 becomes 2.5 and shows as "ダメージチャージ +2.5", while 0
                // shows nothing.
                float bonus = value / 10f;
                if (bonus != 0)
                {
                    _textCharge.text = string.Format("ダメージチャージ +{0}", bonus);
                    ReflectTrigger("chage", value);
                }
            }
        }
        /// <summary>  早解きボーナス 補正  </summary>
        protected uint earlyBonus
        {
            set
            {
                // Unlike the other two bonuses this one is shown unscaled, so 15 becomes "早解きボーナス
                // +15%".
                if(value != 0)
                {
                    _textEarlyBonus.text = string.Format("早解きボーナス +{0}%", value);
                    ReflectTrigger("hayatoki", value);
                }
            }
        }
        /// <summary>  ダメージ・キャンセル  </summary>
        protected bool reflection
        {
            // The flags pass false as well as true, so every assignment reports its state to
            // ReflectTrigger even when the effect is off.
            set { ReflectTrigger("reflection", value); }
        }
        /// <summary>  防御貫通  </summary>
        protected bool defPenetration
        {
            set{ ReflectTrigger("break", value); }
        }
        /// <summary>  ナイスステップ  </summary>
        protected bool nice
        {
            set { ReflectTrigger("nice", value); }
        }
        /// <summary>  要素情報  </summary>
        private ElementInfo info
        {
            set
            {
                _info = value;
                // ダメージ
                SetDamage(_info.damage, _info.critical);        // ダメージの反映
                skillBonus = _info.skillBonus;                  // スキルの補正値
                weakBonus = _info.weakBonus;                    // 弱点補正値
                chargeBonus = _info.chargeBonus;                // ダメージチャージ補正値
                earlyBonus = _info.earlyBonus;                  // 早解きボーナス補正値
                reflection = _info.reflection;                  // ダメージ・キャンセル
                defPenetration = _info.defPenetration;          // 防御力貫通
                nice = _info.nice;                              // ナイス
            }
        }
        #endregion // プロパティ
        #region パブリックメソッド
        /// <summary>
        /// 表示開始
        /// </summary>
        /// <param name="parent">  親オブジェクト  </param>
        /// <param name="position">  エフェクトの配置位置  </param>
        /// <param name="elementInfo">  要素情報  </param>
        /// <param name="isAdditional">  増殖スキルフラグ  </param>
        /// <param name="cb">  終了報告コールバック  </param>
        public void Show(Transform parent, Vector3 position, ElementInfo elementInfo, bool isAdditional, Callback cb)
        {
            // Activated first so the object is live when the info setters write texts and fire
            // triggers.
            gameObject.SetActive(true);
            // Zeroing the world position and re-parenting with worldPositionStays false puts it at
            // the parent's origin before the requested world position is applied.
            transform.position = Vector3.zero;
            transform.SetParent(parent, false);
            transform.position = position;
            // Resetting to originScale undoes any shrink ShiftPosition applied on an earlier
            // showing, so scaling never compounds.
            transform.localScale = originScale;
            // Info goes through the setter, so texts and triggers update before the callback is
            // stored and the offset applied.
            info = elementInfo;
            callback = cb;
            ShiftPosition(isAdditional);
        }

        /// <summary>  エフェクトの表示位置をずらす  </summary>
        /// <param name="isAdditional">  増殖スキルフラグ  </param>
        private void ShiftPosition(bool isAdditional)
        {
            // ランダム要素
            Vector3 pos = Vector3.zero;
            // Each showing is jittered by up to ±0.5 horizontally and ±0.4 vertically in world
            // units so repeated hits do not land exactly on top of each other.
            pos.x = Random.Range(-0.5f, 0.5f);
            pos.y = Random.Range(-0.4f, 0.4f);
            transform.position += pos;
            // 増殖スキル時
            if (isAdditional)
            {
                // ランダム要素
                pos = Vector3.zero;
                pos.x = Random.Range(-0.5f, 0.5f);
                pos.y = Random.Range(0.0f, 0.3f);
                // Extra copies are lifted by 0.5 plus a further 0 to 0.3, so their total vertical
                // offset lands between 0.1 and 1.2 above the given position, and they are then
                // shrunk to 70–85% of their scale.
                transform.position += pos + new Vector3(0, 0.5f, 0);
                // 縮小
                transform.localScale = transform.localScale * Random.Range(0.7f, 0.85f);
            }
        }
        #endregion // パブリックメソッド
        #region 静的メソッド
        /// <summary>
        /// インスタンス生成
        /// </summary>
        /// <param name="parent">  親オブジェクト  </param>
        /// <param name="info">  要素情報  </param>
        /// <param name="isAdditional">  増殖スキルフラグ  </param>
        public static GameFlyTextPlayer Create(Transform parent, ElementInfo info, bool isAdditional)
        {
            // Builds through the path-based overload, then applies info and offset; unlike Show it
            // does not activate the object, reset scale or set a callback.
            var go = Create(parent);
            go.info = info;
            go.ShiftPosition(isAdditional);
            return go;
        }
        /// <summary>
        /// インスタンス生成
        /// </summary>
        /// <param name="parent">  親オブジェクト  </param>
        public static GameFlyTextPlayer Create(Transform parent)
        {
            // GetComponent returns null if the prefab at PrefabPath lacks a GameFlyTextPlayer, and
            // the info overload would then fail on its first assignment.
            var go = GameFlyTextBase.Create(parent, PrefabPath);
            var instance = go.GetComponent<GameFlyTextPlayer>();
            return instance;
        }
        #endregion // 静的メソッド
    }
}
