/*
 * Builds a result-screen panel that shows one character's fragment slots and, when the invite
 * status allows it, an OK button that sends a circle invitation for a user. The caller runs one of
 * the two Init coroutines. Each one first resets the panel by destroying earlier slot nodes and
 * clearing the info list. It then stores the user id and status, shows the OK button only for the
 * OK status, hides the exp gauge, and clones the inactive template node once per slot under the
 * root. Init reads fragment instances from a response cache by serial, while InitNoSerial uses
 * master fragment ids and pads to four slots. InvitePlayer later forwards the stored user id to
 * the scene, once.
 */
using UnityEngine;
using System.Collections;

namespace DungeonResult
{
	public class CircleInviteCharaPanel : MonoBehaviour
	{
		/// <summary>
		/// Passed in by the caller; both Init methods show the OK button only for OK, and every
		/// other value hides it the same way.
		/// </summary>
		public enum InviteStatus
		{
			NG_OTHER,
			OK,
			NG_OWN,
			NG_ALREADY_MYCIRCLE,
			NG_BOT,
			NG_NOT_JOIN_CIRCLE,
		}

		[SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
		private QMAGaugeExp m_gaugeExp;
		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objSrcFragmentsNode;
		[SerializeField, ObjNullChecker.NotNull]
		private RectTransform m_transformFragmentsNodeRoot;

		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objOkButton;

		[SerializeField, ObjNullChecker.NotNull]
		private UnityEngine.UI.Button m_buttonOk;

		[SerializeField, ObjNullChecker.NotNull]
		private GameResult m_scene;

		private QmaEnums.CharaId m_charaId = QmaEnums.CharaId.Invalid;
		private System.Collections.Generic.List<FragmentsInfo> m_fragmentsInfoList = new System.Collections.Generic.List<FragmentsInfo>();

		/// <summary>
		/// Captured by the last Init call and sent by InvitePlayer; it stays 0 if InvitePlayer runs
		/// before any Init.
		/// </summary>
		private uint m_userId;
		private bool m_bSkip = false;

		/// <summary>
		/// Set on the first InvitePlayer call and never cleared in this class, so any later call
		/// sends nothing, even after a new Init.
		/// </summary>
		private bool m_isAlreadyInvite = false;
		private InviteStatus m_inviteStatus;

		private class FragmentsInfo
		{
			public FragmentsThumbnailPrefub component;
			public QmaFragmentsData data = new QmaFragmentsData();
			public Thumbnail.FragmentsThumbnail fragmentsThumb;
		}

		public System.Collections.IEnumerator Init(uint userId, QmaCharacterInstanceData charaData
			, InviteStatus inviteStatus)
		{
			m_bSkip = false;
			m_charaId = charaData.CharaId;
			m_userId = userId;

			// Must run before new nodes are created; otherwise the old slot nodes stay under the
			// root and the info list keeps stale entries.
			ClearAllFragments();

			FragmentsSet fragmentsSet = charaData.GetFragmentsSet();

			string emptyFragmentsPath = FragmentsThumbnailPrefub.GetFragmentsEmptyPath();

			m_inviteStatus = inviteStatus;

			if (m_inviteStatus == InviteStatus.OK)
			{
				m_objOkButton.SetActive(true);
			}
			else if (m_inviteStatus == InviteStatus.NG_OWN)
			{
				m_objOkButton.SetActive(false);
			}
			else
			{
				m_objOkButton.SetActive(false);
			}

			m_gaugeExp.gameObject.SetActive(false);

			// A null set leaves the root with no slot nodes at all, unlike InitNoSerial, which
			// always pads to four.
			if (fragmentsSet != null)
			{
				foreach (ulong serial in fragmentsSet.GetSerials())
				{
					// フラグメントノード作る
					GameObject objFragmentsNode = GameObject.Instantiate(m_objSrcFragmentsNode);
					objFragmentsNode.SetActive(true);
					objFragmentsNode.transform.SetParent(m_transformFragmentsNodeRoot, false);

					QmaFragmentsData fragments = ResponseCacheBase<FragmentsCache>.Instance.Find(serial);

					Thumbnail.FragmentsThumbnail newThumbnail;
					newThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(objFragmentsNode.transform, Thumbnail.Factory.ThumbnailSize.Normal);
					// A serial of 0, or one missing from the cache, gives an empty slot that
					// cannot be touched and is left out of the info list, so only filled slots are
					// tracked.
					if (serial > 0 && fragments != null)
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Get;
						newThumbnail.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;
						newThumbnail.SetFromInstance(fragments);
						newThumbnail.exp = fragments.Exp;

						FragmentsInfo info = new FragmentsInfo();
						info.data = fragments;
						info.fragmentsThumb = newThumbnail;
						m_fragmentsInfoList.Add(info);
					}
					else
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
						newThumbnail.SetCollisionEnable(false);
					}

					newThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
				}
			}

			// All work is done before this single yield, so a caller waiting on the coroutine
			// resumes after one step.
			yield return null;
		}

		public System.Collections.IEnumerator InitNoSerial(uint userId, QmaCharacterInstanceData charaData
			, System.Collections.Generic.List<BattleFragmentsSkill> fragments
			, InviteStatus inviteStatus)
		{
			m_bSkip = false;
			m_charaId = charaData.CharaId;
			m_userId = userId;

			ClearAllFragments();

			m_inviteStatus = inviteStatus;

			if (m_inviteStatus == InviteStatus.OK)
			{
				m_objOkButton.SetActive(true);
			}
			else if (m_inviteStatus == InviteStatus.NG_OWN)
			{
				m_objOkButton.SetActive(false);
			}
			else
			{
				m_objOkButton.SetActive(false);
			}
			

			m_gaugeExp.gameObject.SetActive(false);

			int idx = 0;
			if (fragments != null)
			{
				foreach (var fragment in fragments)
				{
					// フラグメントノード作る
					GameObject objFragmentsNode = GameObject.Instantiate(m_objSrcFragmentsNode);
					objFragmentsNode.SetActive(true);
					objFragmentsNode.transform.SetParent(m_transformFragmentsNodeRoot, false);

					Thumbnail.FragmentsThumbnail newThumbnail;
					newThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(objFragmentsNode.transform, Thumbnail.Factory.ThumbnailSize.Normal);
					// An id of 0 or less marks an empty slot; filled slots take their look from
					// master data, with exp 0 and null instance data, because no owned instance
					// exists here.
					if (fragment.fragments_id > 0)
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Get;
						newThumbnail.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;
						newThumbnail.SetFromDetail(Master.FragmentsAccessor.Find(fragment.fragments_id));
						newThumbnail.exp = 0;

						FragmentsInfo info = new FragmentsInfo();
						info.data = null;
						info.fragmentsThumb = newThumbnail;
						m_fragmentsInfoList.Add(info);
					}
					else
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
						newThumbnail.SetCollisionEnable(false);
					}

					newThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
					idx++;
				}
			}

			// Pads to four slots: two fragments leave idx at 2, so two empty nodes are added; five
			// or more fragments add none, and all of them are shown.
			while (idx < 4)
			{
				// フラグメントノード作る
				GameObject objFragmentsNode = GameObject.Instantiate(m_objSrcFragmentsNode);
				objFragmentsNode.SetActive(true);
				objFragmentsNode.transform.SetParent(m_transformFragmentsNodeRoot, false);

				Thumbnail.FragmentsThumbnail newThumbnail;
				newThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(objFragmentsNode.transform, Thumbnail.Factory.ThumbnailSize.Normal);
				newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
				newThumbnail.SetCollisionEnable(false);
				newThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
				idx++;
			}

			yield return null;
		}

		public void SetSkip(bool bSkip)
		{
			m_bSkip = bSkip;
		}

		private void Awake()
		{
		}

		private void Start()
		{
			// The template stays inactive so it is never shown itself; clones are activated
			// explicitly, and ClearAllFragments skips it so it survives every reset.
			m_objSrcFragmentsNode.gameObject.SetActive(false);
		}

		private void ClearAllFragments()
		{
			// Children are destroyed while the loop walks them; the template is recognised by its
			// transform and kept.
			foreach (Transform child in m_transformFragmentsNodeRoot)
			{
				if (child == m_objSrcFragmentsNode.transform)
				{
					continue;
				}
				GameObject.Destroy(child.gameObject);
			}
			m_fragmentsInfoList.Clear();
		}

		/// <summary>
		/// Meant for the OK button: it disables the button before asking the scene to invite, so a
		/// second press cannot send a second request.
		/// </summary>
		public void InvitePlayer()
		{
			if (!m_isAlreadyInvite)
			{
				m_isAlreadyInvite = true;
				m_buttonOk.interactable = false;
				SoundPlayer.PlaySe("SD_BUTTON1");
				m_scene.InviteCircle(m_userId);
			}
		}
	}
}
