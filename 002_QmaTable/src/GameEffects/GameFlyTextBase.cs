/*
 * Provides the shared base for pooled fly-text popups. It writes damage and critical-damage text
 * and skill bonus text, and drives Animator triggers through ReflectTrigger: a true or nonzero
 * value sets the trigger and a false or zero value resets it. Each frame Update watches animator
 * layer 0. Once the clip passes normalizedTime 1 and a callback has been assigned, it hides the
 * object and reports completion, which lets an owner pool it. The static Create loads a prefab by
 * path and parents it locally at the origin.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace GameEffects
{
	public abstract class GameFlyTextBase : MonoBehaviour
	{
		[SerializeField]
		private Animator _animator = null;

		// ダメージ
		[SerializeField]
		private Text _textDamage = null; 
		[SerializeField]
		private TextEffect _textEffectDamage = null;

		// クリティカルダメ
		[SerializeField]
		private Text _textCritDamage = null; 
		[SerializeField]
		private TextEffect _textEffectCritDamage = null;

		// スキルボーナス
		[SerializeField]
		private TextMeshProUGUI _textSkillBonus = null;

		private Callback _callback = null;
		private Vector3 _originScale = Vector3.one;

		protected Callback callback { set { _callback = value; } }
		protected Vector3 originScale { get { return _originScale; } }

		protected Animator animator { get { return _animator; } }

		/// <summary>
		/// The value is in tenths of a percent: 150 shows "+15%" and fires "skill"; values 0 to 9
		/// integer-divide to 0, so the trigger is reset instead.
		/// </summary>
		protected uint skillBonus { set {
				_textSkillBonus.text = string.Format("スキルボーナス +{0}%", value / 10);
				ReflectTrigger("skill", value / 10);
			}
		}

		public delegate void Callback(GameFlyTextBase text);

		private void Awake()
		{
			// Records the world scale at Awake time, before any reparenting by Show, and exposes
			// it to subclasses.
			_originScale = gameObject.transform.lossyScale;
		}

		private void Update()
		{
			if (_animator == null)
			{
				return;
			}

			// アニメーションに合わせて終了させる
			if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f && _callback != null)
			{
				gameObject.SetActive(false);

				_callback(this);

				return;
			}
		}

		protected void SetDamage(uint damage, bool isCritical)
		{
			// Normal and critical damage use separate Text fields; the critical path also sets the
			// "critical" bool, and both paths fire the "damage value" trigger.
			if (!isCritical)
			{
				_textDamage.text = damage.ToString();
				ReflectTrigger("damage value", true);
				if (_textEffectDamage != null)
				{
					_textEffectDamage.PlayFromHead();
				}
			}
			else
			{
				_textCritDamage.text = damage.ToString();
				_animator.SetBool("critical", true);
				ReflectTrigger("damage value", true);
				if (_textEffectCritDamage != null)
				{
					_textEffectCritDamage.PlayFromHead();
				}
			}
		}

		protected void ReflectTrigger(string triggerName, uint value)
		{
			ReflectTrigger(triggerName, value != 0);
		}
		protected void ReflectTrigger(string triggerName, bool isTrigger)
		{
			if (isTrigger)
			{
				_animator.SetTrigger(triggerName);
			}
			else
			{
				_animator.ResetTrigger(triggerName);
			}
		}

		/// <summary>
		/// ゲームオブジェクト生成
		/// </summary>
		public static GameObject Create(Transform parent, string path)
		{
			GameObject prefab = AbUtil.CreateResourceDefault<GameObject>(path);
			GameObject inst = GameObject.Instantiate<GameObject>(prefab);
			// Uses worldPositionStays false, then zeroes the local position, so the instance
			// appears at the parent's origin in the parent's space.
			inst.transform.SetParent(parent, false);
			inst.transform.localPosition = Vector3.zero;

			return inst;
		}

		protected void HideDamage()
		{
			_textDamage.text = string.Empty;
		}
	}
}
