/*
 * Plays a one-shot combo or damage popup. Create clones a template, positions it and stores the
 * message and animation flags; Start fires the matching Animator triggers. Update destroys the
 * object once the layer 0 state passes normalizedTime 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Object = UnityEngine.Object;

public class GameFlyText : MonoBehaviour
{
	[SerializeField] private Animator animator;
	[SerializeField] private Text[] damage_texts;

	private string m_Trigger;
	private int    m_Combo;
	private bool   m_bNice;
	private bool   m_bCriticalBlock;

	public static GameFlyText Create(GameFlyText org, Vector3 offset, Transform parent, string message, string trigger, int combo, bool bNice, bool bCriticalBlock)
	{
		// Instantiates with worldPositionStays true, then overwrites the local position with
		// offset, so the final position is relative to parent.
		GameFlyText obj = Instantiate(org, parent, true);
		obj.transform.localPosition = offset;
		// Setup runs before Start, so Start sees the stored trigger, combo and flags.
		obj.Setup(message, trigger, combo, bNice, bCriticalBlock);
		return obj;
	}

	private void Setup(string message, string trigger, int combo, bool bNice, bool bCriticalBlock)
	{
		for (int i=0; i<damage_texts.Length; ++i) {
			damage_texts[i].text = message;
		}
		m_Trigger = trigger;
		m_Combo = combo;
		m_bNice = bNice;
		m_bCriticalBlock = bCriticalBlock;
	}

	void Start()
	{
		if (animator == null) {
			animator = GetComponentInChildren<Animator>();
		}
		// Without any Animator nothing is played, and the object is destroyed after 1.5 seconds
		// instead.
		if (animator == null) {
			Object.Destroy(gameObject, 1.5f);
			return;
		}
		// "combo" is set before the triggers fire; "nice" and "block" are added only when their
		// flags are true.
		animator.SetInteger("combo", m_Combo);
		animator.SetTrigger(m_Trigger);
		if (m_bNice) {
			animator.SetTrigger("nice");
		}
		if (m_bCriticalBlock) {
			animator.SetTrigger("block");
		}
	}

	void Update()
	{
		if (animator != null) {
			if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f) {
				Object.Destroy(gameObject);
			}
		}
	}
}
