/*
 * Builds a party of avatars from a deck by cloning the inactive template m_srcAvatar. CoCreate
 * destroys earlier clones and creates one active clone per deck entry beside the template. It
 * starts every member's CoCreate in parallel and yields until all finish. The other methods act on
 * the clones in list order, and IsCreated reports whether every clone has loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using static ObjNullChecker;

public class PartyObject : MonoBehaviour
{
	#region guiUnityPins
	[SerializeField]
	[NotNull]
	private PartyMemberObject m_srcAvatar;
	#endregion

	#region privateメンバー変数
	List<PartyMemberObject>
		m_srcAvatars = new List<PartyMemberObject>();
	#endregion

	#region 実装メソッド
	public System.Collections.IEnumerator Start()
	{
		// Hides the template so only the activated clones appear.
		m_srcAvatar.gameObject.SetActive(false);

		yield return new WaitWhile(() => !this.IsCreated());
	}


	public System.Collections.IEnumerator CoCreate(List<QmaCharacterInstanceData> deck)
	{
		for (var i = 0; i < m_srcAvatars.Count; ++i)
		{
			Destroy(m_srcAvatars[i].gameObject);
		}
		m_srcAvatars.Clear();

		for (var i = 0; i < deck.Count; ++i)
		{
			var clone = Instantiate(m_srcAvatar.gameObject);
			clone.SetActive(true);
			clone.transform.SetParent(m_srcAvatar.transform.parent, false);
			m_srcAvatars.Add(clone.GetComponent<PartyMemberObject>());
		}

		var coroutines = new List<Coroutine>();
		for (var i = 0; i < m_srcAvatars.Count; ++i)
		{
			//↑で生成されてないのでスルー
			if (m_srcAvatars.Count <= i)
			{
				break;
			}
			// Clone i is paired with deck[i]; starting all coroutines before waiting lets the
			// loads overlap.
			coroutines.Add(StartCoroutine(m_srcAvatars[i].CoCreate(deck[i])));
		}

		foreach (var c in coroutines)
		{
			yield return c;
		}
	}

	public void PlayAnimationAllMembers(string animName)
	{
		for (var i = 0; i < m_srcAvatars.Count; ++i)
		{
			PlayAnimationByMemberIdx(i, animName);
		}
	}

	public void SetDisp(bool flag)
	{
		for (var i = 0; i < m_srcAvatars.Count; ++i)
		{
			m_srcAvatars[i].gameObject.SetActive(flag);
		}
	}

	public void PlayAnimationByMemberIdx(int idx, string animName)
	{
		if (m_srcAvatars.Count <= idx)
		{
			return;
		}

		if (!m_srcAvatars[idx].IsCreated())
		{
			return;
		}

		m_srcAvatars[idx].unit.PlayAnimation(animName);
	}

	public void PlayAnimationByCharaId(QmaEnums.CharaId charaId, string animName)
	{
		// Matches the first member whose unit reports this character, without checking IsCreated.
		var avatar = m_srcAvatars.Find((data) => data.unit.idChara == charaId);
		if (avatar == null)
		{
			return;

		}

		avatar.unit.PlayAnimation(animName);
	}

	/// <summary>
	/// An empty party counts as created; a member whose deck entry was Invalid keeps this false.
	/// </summary>
	public bool IsCreated()
	{
		if (m_srcAvatars == null)
		{
			return false;
		}

		bool is_created = true;
		for (var i = 0; i < m_srcAvatars.Count; ++i)
		{
			if (!m_srcAvatars[i].IsCreated())
			{
				is_created = false;
			}
		}

		return is_created;
	}
	#endregion
}
