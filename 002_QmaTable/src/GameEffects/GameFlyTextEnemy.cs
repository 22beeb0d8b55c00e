/*
 * Builds the fly text that appears over the player side, showing damage, heal, heal charge, block,
 * guts and skill bonus. An ElementInfo carries all values, and assigning it through the private
 * info setter pushes each value into its text and animator trigger in a fixed order. Show
 * reparents and activates a pooled instance, applies the info and then sets the callback, which
 * GameFlyTextBase.Update uses to report the end. The Create overloads load the prefab; the
 * overload that takes an info applies it without a callback.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace GameEffects
{
	/// <summary>
	/// プレイヤー側へのフライテキスト
	/// </summary>
	public class GameFlyTextEnemy : GameFlyTextBase
	{
		private const string PrefabPath = "SceneData/GamePlay/FlyText_damage/FlyText_Enemy.prefab";

		// 回復量
		[SerializeField]
		private Text _textHeal = null;
		[SerializeField]
		private TextEffect _textEffectHeal = null;
		// ヒールチャージ
		[SerializeField]
		private TextMeshProUGUI _textHealCharge = null;
		// ブロック
		[SerializeField]
		private TextMeshProUGUI _textBlock = null;
		// 根性
		[SerializeField]
		private TextMeshProUGUI _textGuts = null;

		private ElementInfo _info = null;

		public class ElementInfo
		{
			public uint damage { get; set; }
			public bool critical { get; set; }
			public uint skillBonus { get; set; }
			public uint heal { get; set; }
			public uint healCharge { get; set; }
			public uint block { get; set; }
			public bool guts { get; set; }

			/// <summary>
			/// Resets every field to zero or false, so a reused ElementInfo fires no leftover
			/// triggers.
			/// </summary>
			public void Clear()
			{
				damage = 0;
				critical = false;
				skillBonus = 0;
				heal = 0;
				healCharge = 0;
				block = 0;
				guts = false;
			}

			/// <summary>
			/// Because of the Conditional attributes, calls to Log are removed unless DEBUG or
			/// DEBUG_GAME_LOGGER is defined.
			/// </summary>
			[System.Diagnostics.DebuggerHidden]
			[System.Diagnostics.Conditional("DEBUG_GAME_LOGGER")]
			[System.Diagnostics.Conditional("DEBUG")]
			public void Log()
			{
				var sb = new System.Text.StringBuilder();
				sb.AppendFormat("damage : {0}\n", damage)
				 .AppendFormat("critical : {0}\n", critical)
				 .AppendFormat("skillBonus : {0}\n", skillBonus)
				 .AppendFormat("heal : {0}\n", heal)
				 .AppendFormat("healCharge : {0}\n", healCharge)
				 .AppendFormat("block : {0}\n", block)
				 .AppendFormat("guts : {0}", guts);
			}
		}

		protected uint heal {
			set {
				_textHeal.text = value.ToString();	
				// The uint overload fires "heal value" for any nonzero amount and resets it for
				// zero.
				ReflectTrigger("heal value", value);
				if ((bool)_textEffectHeal)
				{
					_textEffectHeal.PlayFromHead();
				}
			}
		} 

		protected uint healCharge {
			set {
				_textHealCharge.text = string.Format("ヒールチャージ +{0}", value);
				ReflectTrigger("chage", value); 
			}
		}

		protected uint block {
			set {
				// Zero only clears the text and returns, so the "block" trigger is left unchanged.
				if (value == 0) {
					_textBlock.text = string.Empty;
					return;
				} else if (value >= 1000)
				{
					_textBlock.text = "ノーダメージ";
					// クリティカルOFF
					this.animator.SetBool("critical", false);
					// ダメージHIDE
					HideDamage();
				} else {
					_textBlock.text = string.Format("ブロック -{0}%", (float)value / 10.0f);	
				}
				ReflectTrigger("block", value);
			}
		}

		protected bool reflection {
			set { 
				ReflectTrigger("reflection", value);
			}
		}

		protected bool guts {
			set { 
				ReflectTrigger("guts", value);
			}
		}

		private ElementInfo info {
			set {
				_info = value;

				// Damage is applied before block, so a full block can afterwards clear the damage
				// text and critical flag that SetDamage set.
				SetDamage(_info.damage, _info.critical);
				skillBonus = _info.skillBonus;
				heal = _info.heal;
				healCharge = _info.healCharge;
				block = _info.block;
				guts = _info.guts;
			}
		}

		public void Show(Transform parent, ElementInfo elementInfo, GameFlyTextBase.Callback cb)
		{
			// worldPositionStays false keeps the prefab's local layout under the new parent; the
			// object is activated before the info is applied, so the animator triggers land on an
			// active Animator.
			this.transform.SetParent(parent, false);
			this.gameObject.SetActive(true);
			this.info = elementInfo;
			this.callback = cb;
		}

		/// <summary>
		/// スタート前に呼ばれる生成メソッド
		/// </summary>
		public static GameFlyTextEnemy Create(Transform parent, GameFlyTextEnemy.ElementInfo info)
		{
			GameFlyTextEnemy ins = Create(parent);
			// No callback is set here, so GameFlyTextBase.Update never hides this instance or
			// reports it for pooling.
			ins.info = info;
			return ins;
		}

		public static GameFlyTextEnemy Create(Transform parent)
		{
			GameObject obj = GameFlyTextBase.Create(parent, GameFlyTextEnemy.PrefabPath);
			var flyText = obj.GetComponent<GameFlyTextEnemy>();
			return flyText;
		}
	}
}
