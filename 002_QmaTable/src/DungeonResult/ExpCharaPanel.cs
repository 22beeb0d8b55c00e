/*
 * Result-screen panel for one character that shows its fragment slots and animates an experience
 * gauge from the pre-result exp by the gained amount, listing stat gains when levels rise. Init
 * takes before and after character data. It records the exp and five stats and sets the gauge cap.
 * It then builds one slot node per fragment serial, marking slots past the open slot count as
 * locked and remembering their unlock level by slot index. InitNoSerial builds a static view from
 * master fragment ids, pads to four slots and hides the gauge. CoPlayExp must follow Init: it
 * starts the gauge animation, whose callbacks unlock crossed slots and build the stat text, then
 * waits until the gauge stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace DungeonResult
{
	public class ExpCharaPanel : MonoBehaviour
	{
		public class OnLevelUpEvent : UnityEngine.Events.UnityEvent<QmaEnums.CharaId, uint> { };

		[SerializeField, ObjNullChecker.NotNull, Header("GameObjects")]
		private QMAGaugeExp m_gaugeExp;
		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objBaloon;
		[SerializeField, ObjNullChecker.NotNull]
		private UnityEngine.UI.Text m_textLvUpBaloonStatus;

		[SerializeField, ObjNullChecker.NotNull]
		private GameObject m_objSrcFragmentsNode;
		[SerializeField, ObjNullChecker.NotNull]
		private RectTransform m_transformFragmentsNodeRoot;

		private QmaEnums.CharaId m_charaId = QmaEnums.CharaId.Invalid;
		private uint m_addExp = 0;
		private uint m_prevExp = 0;
		/// <summary>
		/// Unlock level per slot index, where 0 means nothing to unlock; Init writes it by slot
		/// index, so locked slots must have an index below four.
		/// </summary>
		private List<uint> m_levelSlotOpen = new List<uint> { 0, 0, 0, 0 };
		private List<FragmentsInfo> m_fragmentsInfoList = new List<FragmentsInfo>();

		/// <summary>
		/// Copied from before and after data; the stat text subtracts before from after as uint, so
		/// it assumes stats only grow.
		/// </summary>
		private uint m_beforeHp, m_beforeAtk, m_beforeDef, m_beforeTec, m_beforeMnd;
		private uint m_afterHp, m_afterAtk, m_afterDef, m_afterTec, m_afterMnd;

		private bool m_bSkip = false;

		/// <summary>
		/// When true, CoPlayExp skips the animation and just yields once; InitNoSerial sets it, and
		/// nothing in this class clears it.
		/// </summary>
		private bool m_bDisactiveGauge = false;

		public int m_cntSeGauge;

		private OnLevelUpEvent m_onLevelUpEvent = new OnLevelUpEvent();

		/// <summary>
		/// Holds every created thumbnail in slot order, empty and locked included, so that index
		/// cnt in the first gauge callback matches m_levelSlotOpen.
		/// </summary>
		private List<Thumbnail.FragmentsThumbnail> m_listFragmentsThumb = new List<Thumbnail.FragmentsThumbnail>();

		private class FragmentsInfo
		{
			public uint addExp;
			public uint prevExp;
			public FragmentsThumbnailPrefub component;
			public QmaFragmentsData data = new QmaFragmentsData();
			public Thumbnail.FragmentsThumbnail fragmentsThumb;
		}

		public OnLevelUpEvent OnLevelUp { get { return m_onLevelUpEvent; } }

		public System.Collections.IEnumerator Init(QmaCharacterInstanceData charaDataBeforeResult, QmaCharacterInstanceData charaDataAfterResult, List<QmaFragmentsData> fragmentsDatasBeforeResult
			, uint addExpChara, uint addExpFragments)
		{
			m_bSkip = false;
			m_charaId = charaDataBeforeResult.CharaId;
			m_addExp = addExpChara;
			m_prevExp = charaDataBeforeResult.Exp;

			m_beforeHp = charaDataBeforeResult.HP;
			m_beforeAtk = charaDataBeforeResult.Atk;
			m_beforeDef = charaDataBeforeResult.Def;
			m_beforeTec = charaDataBeforeResult.Tec;
			m_beforeMnd = charaDataBeforeResult.Mnd;

			m_afterHp = charaDataAfterResult.HP;
			m_afterAtk = charaDataAfterResult.Atk;
			m_afterDef = charaDataAfterResult.Def;
			m_afterTec = charaDataAfterResult.Tec;
			m_afterMnd = charaDataAfterResult.Mnd;

			// The gauge starts at the pre-result exp; CoPlayExp later adds m_addExp on top of it.
			m_gaugeExp.SetExp(m_prevExp);
			m_gaugeExp.SetLvCap(ResponseCacheBase<UserDataCache>.Instance.Get().CharaMaxLevel);


			// A character already at the cap gets no level-up display; this overrides the true
			// value set in Awake.
			if (charaDataBeforeResult.Level == ResponseCacheBase<UserDataCache>.Instance.Get().CharaMaxLevel) 
			{
				m_gaugeExp.SetDispPlayLvUp(false);
			}

			ClearAllFragments();

			FragmentsSet fragmentsSet = charaDataBeforeResult.GetFragmentsSet();

			string emptyFragmentsPath = FragmentsThumbnailPrefub.GetFragmentsEmptyPath();
			string prefabPath = string.Empty;

			int cnt = 0;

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
					if (serial > 0 && fragments != null)
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.BattleResult;
						newThumbnail.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;

						QmaFragmentsData prevInstanceData = null;
						// Finds the pre-result copy of the same fragment by serial so the
						// thumbnail starts from its old exp; the first match wins.
						if (fragmentsDatasBeforeResult.Count > 0)
						{
							foreach (var data in fragmentsDatasBeforeResult)
							{
								if (data.SerialId == serial)
								{
									prevInstanceData = data;
									break;
								}
							}
						}

						newThumbnail.SetFromInstance(fragments);

						if (prevInstanceData != null)
						{
							newThumbnail.exp = prevInstanceData.Exp;
						}
						else
						{
							// Fallback when no pre-result copy exists: a cached exp of 500 with a
							// gain of 120 starts the thumbnail at 380.
							newThumbnail.exp = fragments.Exp - addExpFragments;
						}

						FragmentsInfo info = new FragmentsInfo();
						info.data = fragments;
						info.fragmentsThumb = newThumbnail;
						info.addExp = addExpFragments;
						// prevExp holds the cached, current exp, not the pre-result value that was
						// put on the thumbnail.
						info.prevExp = fragments.Exp;
						m_fragmentsInfoList.Add(info);
					}
					else
					{
						// Slots at or past the open slot count are locked; with FragmentsSlot 2,
						// slot cnt 2 is locked, shows its open level in the alert, and stores that
						// level at index 2 for unlocking during the animation.
						if (cnt >= charaDataBeforeResult.FragmentsSlot)
						{
							uint openLevel = Utils.GetSlotOpenLevel(charaDataBeforeResult.CharaId, cnt);
							newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.LockedSlot;
							newThumbnail.SetAlert(Master.StringAccessor.GetFormat("THUMB_ALERT_OPEN_LEVEL", openLevel));
							m_levelSlotOpen[cnt] = openLevel;
						}
						else
						{
							newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
						}
						newThumbnail.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;
						newThumbnail.SetCollisionEnable(false);
					}

					newThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);
					newThumbnail.SetTextScales(1.5f);

					m_listFragmentsThumb.Add(newThumbnail);

					cnt++;
				}
			}

			yield return null;
		}

		public System.Collections.IEnumerator InitNoSerial(QmaCharacterInstanceData charaDataResult, List<BattleFragmentsSkill> fragments)
		{
			m_bSkip = false;
			m_charaId = charaDataResult.CharaId;
			m_addExp = 0;
			m_prevExp = charaDataResult.Exp;

			m_beforeHp = charaDataResult.HP;
			m_beforeAtk = charaDataResult.Atk;
			m_beforeDef = charaDataResult.Def;
			m_beforeTec = charaDataResult.Tec;
			m_beforeMnd = charaDataResult.Mnd;

			m_afterHp = charaDataResult.HP;
			m_afterAtk = charaDataResult.Atk;
			m_afterDef = charaDataResult.Def;
			m_afterTec = charaDataResult.Tec;
			m_afterMnd = charaDataResult.Mnd;

			m_gaugeExp.gameObject.SetActive(false);
			m_bDisactiveGauge = true;

			ClearAllFragments();

			string prefabPath = string.Empty;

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
					if (fragment.fragments_id > 0)
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Get;
						newThumbnail.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;
						newThumbnail.SetFromDetail(Master.FragmentsAccessor.Find(fragment.fragments_id));
						newThumbnail.exp = 0;

						FragmentsInfo info = new FragmentsInfo();
						info.data = null;
						info.fragmentsThumb = newThumbnail;
						info.addExp = 0;
						info.prevExp = 0;
						m_fragmentsInfoList.Add(info);
					}
					else
					{
						newThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
						newThumbnail.touchMode = Thumbnail.ThumbnailBase.ButtonMode.ToolTip;
						newThumbnail.SetCollisionEnable(false);
					}

					newThumbnail.SetRectType(Thumbnail.ThumbnailBase.RectType.Square);

					m_listFragmentsThumb.Add(newThumbnail);

					idx++;
				}
			}

			// Same padding as in the serial path: slots are filled with empty ones up to four, and
			// none are added when there are already four or more.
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

				m_listFragmentsThumb.Add(newThumbnail);

				idx++;
			}

			yield return null;
		}

		public System.Collections.IEnumerator CoPlayExp(float gaugeExtendTime, int idx)
		{
			if (m_bDisactiveGauge)
			{
				yield return null;
			}
			else
			{
				// The first callback gets a (from, to) pair and unlocks each slot whose stored
				// level lies in (from, to]: a level of 20 unlocks for 18 to 20 but not for 20 to
				// 22. The second callback builds the stat text, and the third clears the shared
				// sound flag and returns false.
				m_gaugeExp.PlaySetAddExp(m_addExp,
					(uint from, uint to) =>
					{
						// A static flag shared through ExpWindow lets the sound play once even
						// when several panels fire together; the third callback resets it.
						if (!ExpWindow.bPlaySeLevelUpIdx)
						{
							ExpWindow.bPlaySeLevelUpIdx = true;
							SoundPlayer.PlaySeOverlap("SD_RS_LEVEL_UP1");
						}
						int cnt = 0;
						foreach (var level in m_levelSlotOpen)
						{
							if (level > 0 && from < level && level <= to)
							{
								m_listFragmentsThumb[cnt].buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Empty;
								m_listFragmentsThumb[cnt].SetInteractable(true);
							}
							cnt++;
						}
					},
					(uint from, uint to) =>
					{
						System.Text.StringBuilder name = new System.Text.StringBuilder();
						System.Text.StringBuilder value = new System.Text.StringBuilder();

						// Only stats that changed are listed; names are right-aligned to width 3
						// and values carry a plus sign, one line each, so the two columns stay
						// aligned.
						if (m_beforeHp != m_afterHp)
						{
							name.AppendFormat("{0,3}\n", Master.StringAccessor.Find("WORD_HP_JP").str);
							value.AppendFormat("+{0}\n", m_afterHp - m_beforeHp);
						}
						if (m_beforeAtk != m_afterAtk)
						{
							name.AppendFormat("{0,3}\n", Master.StringAccessor.Find("WORD_ATK_JP").str);
							value.AppendFormat("+{0}\n", m_afterAtk - m_beforeAtk);
						}
						if (m_beforeDef != m_afterDef)
						{
							name.AppendFormat("{0,3}\n", Master.StringAccessor.Find("WORD_DEF_JP").str);
							value.AppendFormat("+{0}\n", m_afterDef - m_beforeDef);
						}
						if (m_beforeTec != m_afterTec)
						{
							name.AppendFormat("{0,3}\n", Master.StringAccessor.Find("WORD_TEC_JP").str);
							value.AppendFormat("+{0}\n", m_afterTec - m_beforeTec);
						}
						if (m_beforeMnd != m_afterMnd)
						{
							name.AppendFormat("{0,3}", Master.StringAccessor.Find("WORD_MND_JP").str);
							value.AppendFormat("+{0}\n", m_afterMnd - m_beforeMnd);
						}

						m_gaugeExp.SetLvUpStatusText(value.ToString(), name.ToString());
					},
					() =>
					{
						if (ExpWindow.bPlaySeLevelUpIdx)
						{
							ExpWindow.bPlaySeLevelUpIdx = false;
						}

						return false;
					}
				);

				// Hands each filled fragment its gain so its thumbnail can show the added exp;
				// empty and locked slots are not in the info list and get nothing.
				for (int i = 0; i < m_fragmentsInfoList.Count; i++)
				{
					FragmentsInfo info = m_fragmentsInfoList[i];
					info.fragmentsThumb.addExp = info.addExp;
				}

				// Keeps the coroutine alive until the gauge reports it has stopped, so a caller
				// can play panels one after another.
				yield return new WaitWhile(() => { return m_gaugeExp.IsPlaying(); });
			}
		}

		public void SetSkip(bool bSkip)
		{
			m_bSkip = bSkip;
		}

		private void Awake()
		{
			// The gauge is configured once here; Init only changes the level-up display when the
			// character is already at the cap.
			m_gaugeExp.SetExpKind(QMAGaugeExp.ExpKind.Character);
			m_gaugeExp.SetPreviewMode(false);
			m_gaugeExp.SetDispLevel(true);
			m_gaugeExp.SetDispLestExp(true);
			m_gaugeExp.SetDispPlayLvUp(true);
			m_gaugeExp.SetDispPlayLvUpParam(true);
		}

		private void Start()
		{
			m_objBaloon.SetActive(false);
			m_objSrcFragmentsNode.gameObject.SetActive(false);
			// Registers a listener that does nothing, so the event has at least one listener;
			// callers attach their own through OnLevelUp.
			m_onLevelUpEvent.AddListener((QmaEnums.CharaId charaid, uint lv) => { });
		}

		private void ClearAllFragments()
		{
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
		/// At the level cap, hides the balloon and raises no event; below it, shows the balloon and
		/// raises OnLevelUp with the character and level.
		/// </summary>
		private void PlayLvUp(QmaEnums.CharaId charaId, uint level)
		{
			if (level == ResponseCacheBase<UserDataCache>.Instance.Get().CharaMaxLevel)
			{
				m_objBaloon.SetActive(false);
			}
			else
			{
				m_objBaloon.SetActive(true);
				m_onLevelUpEvent.Invoke(charaId, level);
			}
		}
	}
}
