/*
 * Shows the player's fragment thumbnails for several screens: the equipped set, equip selection,
 * combine base and material, limit-break base and material, weapon combine material, and selling.
 * Each Co method takes the fragment cache list, drops entries that do not fit the screen with
 * RemoveAll, sorts the rest, and hands them to CoGeneratePossessionsList with a per-thumbnail
 * callback. That callback sets the button state, marks default selections and can lock thumbnails.
 * The non-Co wrappers stop the generation kept in m_coroutine before starting the next, so a
 * second request replaces the first. Programmatic selections switch EnableTapEvent off around
 * SetSelected and back on afterwards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using QmaEnums;
using QmaTableTypes;
using UnityEngine.Events;
using static Master;

namespace Thumbnail
{
	/// <summary>
	/// 術型サムネイル一覧クラス
	/// </summary>
	public class FragmentsList : FragmentsThumbnailList
	{
		/// <summary>
		/// Prefab loaded and instantiated by Create; it must carry a FragmentsList component, or
		/// GetComponent returns null and Initialize fails.
		/// </summary>
		private const string FragmentsEquipPath = "SceneData/Common/ThumbnailList/FragmentsList.prefab";		

		private const string Tutorial6EquipPath = "SceneData/Tutorial/TutorialScript/Tutorial6_1.txt";

		/// <summary>
		/// Handle of the generation coroutine most recently started by a wrapper; each wrapper
		/// stops it and clears it before starting a new one.
		/// </summary>
		private Coroutine m_coroutine = null;

		//-------------------------------------------------------------

		/// <summary>
		/// インスタンス化
		/// </summary>
		/// <param name="parent">親Transform</param>
		/// <returns>生成したインスタンス</returns>
		public static FragmentsList Create(Transform parent)
		{
			GameObject original = AbUtil.CreateResourceDefault<GameObject>(FragmentsEquipPath);
			GameObject obj = GameObject.Instantiate(original) as GameObject;
			// Passing false keeps the prefab's local layout under the new parent instead of
			// preserving its world position.
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			// The list is returned inactive, and Unity refuses StartCoroutine on an inactive
			// object, so the caller must activate it before using the wrapper methods.
			obj.SetActive(false);

			FragmentsList list = obj.GetComponent<FragmentsList>();
			list.Initialize(null);

			return list;
		}
		
		/// <summary>
		/// 獲得済みリストの生成
		/// </summary>
		public void GeneratePossessionsListForEquipSet(QmaEnums.CharaId _charaId)
		{
			ClearThumbnail();

			QmaCharacterInstanceData charaData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
			FragmentsSet fragmentsSet = charaData.GetFragmentsSet();
			// Always four entries, one per slot in order, so the loops below build exactly four
			// thumbnails even when the character has fewer open slots.
			List<ulong> getArray = new List<ulong>() {
				fragmentsSet.Fragments1Serial,
				fragmentsSet.Fragments2Serial,
				fragmentsSet.Fragments3Serial,
				fragmentsSet.Fragments4Serial,
			};

			List<QmaFragmentsData> eSetInstData = new List<QmaFragmentsData>();

			for (int i = 0; i < getArray.Count; i++) {
				// An entry is null when Find returns nothing for that serial; the loop below shows
				// a null entry as an empty slot.
				QmaFragmentsData fragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(getArray[i]);
				eSetInstData.Add(fragmentsData);
			}

			int slotNum = charaData.FragmentsSlot;

			for (int i = 0; i < eSetInstData.Count; i++) {
				QmaFragmentsData data = eSetInstData[i];

				var generatedThumb = Factory.CreateFragmentsThumbnail(this.content, Factory.ThumbnailSize.Normal);
				AddThumbnail(generatedThumb);

				// 未開放の場合
				if (i >= slotNum) {
					uint level = Utils.GetSlotOpenLevel(_charaId, i);
					generatedThumb.buttonState = FragmentsThumbnail.ButtonState.LockedSlot;
					generatedThumb.SetAlert(Master.StringAccessor.GetFormat("THUMB_ALERT_OPEN_LEVEL", level));					
				} else if (data == null) {
					generatedThumb.buttonState = FragmentsThumbnail.ButtonState.Empty;
				} else {
					generatedThumb.SetFromInstance(data);
					generatedThumb.buttonState = FragmentsThumbnail.ButtonState.EquipSlot;
				}
			}
		}

		private IEnumerator CoTutorialEquip()
		{
			// Initializes the tutorial player, loads the script at Tutorial6EquipPath and waits
			// until all of its cuts have played.
			var ts = TutorialScript.GetInstance();
			ts.Initialize();
			ts.LoadScript(Tutorial6EquipPath);
			yield return ts.CoPlayCutAll();
		}

		/// <summary>
		/// 装備結果
		/// </summary>
		public struct EquipResult
		{
			public ulong serialId;
			public uint fragmentsId;
			public QmaEnums.CharaId usedCharaId;
			public bool bOtherUsed;
			public bool bCancel;
		}

		/// <summary>
		/// 獲得済みリストの生成 術型装備
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForEquip(QmaEnums.CharaId _charaId, int _slotIndex)
		{
			QmaCharacterInstanceData charaData =
				ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
			QmaTableTypes.CharacterDetail charaDetail =
				Master.CharacterAccessor.Find(_charaId);

			QmaFragmentsData fromFragments = null;

			// True until the first callback runs; that call adds one extra EquipSelect thumbnail
			// that is never filled from data and moves it to the front. With an empty data list
			// the callback never runs and no extra thumbnail appears.
			bool firstAdd = true;
			// The serial in the slot being edited; it is preselected below, but a serial of 0
			// never matches because of the nonzero check.
			ulong defaultSelectSerialId = charaData.GetFragmentsSet().GetSerialByIndex(_slotIndex);

			AddSingleSelectEvent();

			int oneFrameGenNum = 3;

			List<QmaFragmentsData> generateDataList =
				ResponseCacheBase<FragmentsCache>.Instance.List;
			// Order: fragments on this character come first in slot order, then the rest by
			// rarity, level and base power descending, then fragments_id ascending. For example,
			// with A equipped in slot 1, B in slot 0 and C unequipped, the result is B, A, C.
			generateDataList.Sort(
				delegate(QmaFragmentsData _lhs, QmaFragmentsData _rhs)
			{
				int lhsIndex = charaData.GetFragmentsSet().GetSlotIndex(_lhs.SerialId);
				int rhsIndex = charaData.GetFragmentsSet().GetSlotIndex(_rhs.SerialId);	

				// lhsだけ既に付けてて、rhsは付けていない
				if (lhsIndex >= 0 && rhsIndex < 0) {
					return -1;
				}

				// rhsだけ既に付けてて、lhsは付けていない
				if (lhsIndex < 0 && rhsIndex >= 0) {
					return 1;
				}

				// どちらも付けていない場合
				if (lhsIndex < 0 && rhsIndex < 0) {
					// 比較順番
					// レア度->レベル->基礎攻撃力->Master.fragment_Id

					// レア度
					if (_lhs.Detail.rarity > _rhs.Detail.rarity) {
						return -1;
					} else if (_lhs.Detail.rarity < _rhs.Detail.rarity) {
						return 1;
					}

					// レベル
					if (_lhs.Level > _rhs.Level) {
						return -1;
					} else if (_lhs.Level < _rhs.Level) {
						return 1;
					}

					// 基礎攻撃力
					uint lhsBasePower = ResponseCacheUtil.GetFragmentsBasePower(_lhs.SerialId);
					uint rhsBasePower = ResponseCacheUtil.GetFragmentsBasePower(_rhs.SerialId);
					if (lhsBasePower > rhsBasePower) {
						return -1;
					} else if (lhsBasePower < rhsBasePower) {
						return 1;
					}

					//  Master.fragment_Id
					if (_lhs.Detail.fragments_id > _rhs.Detail.fragments_id) {
						// Unlike the keys above, fragments_id is ascending: the smaller id comes
						// first.
						return 1;
					} else if (_lhs.Detail.fragments_id < _rhs.Detail.fragments_id) {
						return -1;
					}

					// 全部同じ
					return 0;
				}
					
				// どちらも付けている場合
				if (lhsIndex >= 0 && rhsIndex >= 0) {
					if (lhsIndex < rhsIndex) {
						return -1;
					} else {
						return 1;
					}
				}

				return 0;
			});

			// Yielding the enumerator runs the generation as a nested step of this coroutine, so
			// this method finishes only after every thumbnail is built.
			yield return CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					var thumb = _thumb;
					thumb.buttonState = FragmentsThumbnail.ButtonState.EquipSelect;
					thumb.SetDiffInstance(fromFragments);

					if (firstAdd) 
					{
						FragmentsThumbnail generatedThumb = null;
							
						generatedThumb = Factory.CreateFragmentsThumbnail(content, Factory.ThumbnailSize.Normal);
						generatedThumb.buttonState = FragmentsThumbnail.ButtonState.EquipSelect;
						generatedThumb.transform.SetAsFirstSibling();

						AddThumbnail(generatedThumb);

						firstAdd = false;
					}

					if (thumb.instanceData != null && thumb.instanceData.SerialId != 0 &&
						thumb.instanceData.SerialId == defaultSelectSerialId) 
					{
						thumb.SetSelected(true, true);
					}

					// このキャラが装備中のものは選ばないようにする
					if (thumb.equipState != ElementEquip.EquipState.NotEuquipped &&
						thumb.equipCharaId == _charaId) 
					{
						// A thumbnail whose equip character is this character and whose serial
						// occupies one of its slots is made non-interactable, so it cannot be
						// chosen again.
						int slotIndex = charaData.GetFragmentsSet().GetSlotIndex(_thumb.serialId);
						if (0 <= slotIndex) {
							thumb.SetInteractable(false);
						}
					}
				},
				oneFrameGenNum);
		}

		/// <summary>
		/// 獲得済みリストの生成 術型合成 ベース
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForCombineBase(ulong _defaultSelectSerialId)
		{
			List<QmaFragmentsData> generateDataList = 
				ResponseCacheBase<FragmentsCache>.Instance.List;
				// ベースにはlv最大になっている術型は含まない
			generateDataList.RemoveAll(delegate(QmaFragmentsData _data)
			{
				// Fragments whose Level has reached LevelMax are dropped, so only fragments that
				// can still level up appear as a base.
				if (_data.LevelMax <= _data.Level) {
					return true;
				}

				return false;
			});
			generateDataList.Sort(
				(Comparison<QmaFragmentsData>)SortFragmentsFunc.CompositionBaseDefault);

			AddSingleSelectEvent();

			int oneFrameGenNum = 3;

			yield return StartCoroutine(CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					_thumb.buttonState = FragmentsThumbnail.ButtonState.CombineBase;
					if (_defaultSelectSerialId == _thumb.serialId) {
						// Tap events are off during the programmatic selection and switched back
						// on right after, so the preselection does not count as a user tap.
						this.EnableTapEvent = false;
						_thumb.SetSelected(true, true);
						this.EnableTapEvent = true;
					}
				},
				oneFrameGenNum));
		}

		public void GeneratePossessionsListForCombineBase(ulong _defaultSelectSerialId)
		{
			// Stops the previous generation first, so a new request replaces a run still in
			// progress.
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}

			m_coroutine = StartCoroutine(CoGeneratePossessionsListForCombineBase(_defaultSelectSerialId));
		}

		public IEnumerator CoSelectCombineBase(
			ulong _defaultSelectSerialId,
			UnityAction<ulong> _onSelect, 
			 UnityAction<ulong> _onLongTap)
		{
			yield return null;
		}

		/// <summary>
		/// 獲得済みリストの生成 術型合成 素材
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForCombineSozai(ulong _baseSerialId, List<ulong> _defaultSelectedIdList)
		{
			List<QmaFragmentsData> generateDataList = 
				ResponseCacheBase<FragmentsCache>.Instance.List;
			generateDataList.RemoveAll(delegate(QmaFragmentsData _data)
			{
				// Only the chosen base is removed; every other fragment, equipped or not, stays as
				// a material candidate.
				if (_data.SerialId == _baseSerialId) 
				{
					return true;
				}
				return false;
			});
			generateDataList.Sort(
				(Comparison<QmaFragmentsData>)SortFragmentsFunc.CompositionSozaiDefault);

			int oneFrameGenNum = 3;

			yield return StartCoroutine(CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					_thumb.buttonState = FragmentsThumbnail.ButtonState.CombineSozai;
					if (_defaultSelectedIdList.Contains(_thumb.serialId)) {
						this.EnableTapEvent = false;
						_thumb.SetSelected(true, true);
						this.EnableTapEvent = true;
					}
				},
				oneFrameGenNum));
		}

		public void GeneratePossessionsListForCombineSozai(ulong _baseSerialId, List<ulong> _defaultSelectedIdList)
		{
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}

			m_coroutine = StartCoroutine(CoGeneratePossessionsListForCombineSozai(_baseSerialId, _defaultSelectedIdList));
		}

		public IEnumerator CoSelectCombineSozai(
			ulong _baseSerialId, 
			List<ulong> _defaultSelectedIdList, 
			int _selectMaxNum,
			UnityAction<List<ulong>> _onSelect, 
			UnityAction<ulong> _onLongTap)
		{
			yield return null;
		}

		/// <summary>
		/// 獲得済みリストの生成 術型限界突破 ベース
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForLimitBreakBase(ulong _defaultSelectSerialId)
		{
			List<QmaFragmentsData> generateDataList = 
				ResponseCacheBase<FragmentsCache>.Instance.List;
			// ベースにはランク4以上の術型は含まない
			generateDataList.RemoveAll(delegate(QmaFragmentsData _data)
			{		
				// Ranks 4 and up are dropped, so only ranks up to 3 can be a limit-break base.
				if (_data.Rank >= 4) {
					return true;
				}
				return false;
			});
			generateDataList.Sort(
				(Comparison<QmaFragmentsData>)SortFragmentsFunc.LimitBrakeBaseDefault);

			AddSingleSelectEvent();

			int oneFrameGenNum = 3;

			yield return StartCoroutine(CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					_thumb.buttonState = FragmentsThumbnail.ButtonState.CombineBase;

					// This list holds every owned fragment with the same fragmentsId, including
					// the base itself, so a count of 2 means at least one other copy exists.
					List<QmaFragmentsData> frags = ResponseCacheBase<FragmentsCache>.Instance.FindFromFragmentsId(_thumb.fragmentsId);

					QmaFragmentsData baseFragments = ResponseCacheBase<FragmentsCache>.Instance.Find(_thumb.serialId);

					QmaItemInstanceData itemData = ResponseCacheBase<ItemCache>.Instance.Find(GetLimitBreakItemId(baseFragments.Detail.emblem));

					bool bOk = false;

					// A base is usable if the item of its emblem colour is owned in at least the
					// required count, or if a second copy of the fragment exists; otherwise it is
					// locked and gets the NotEnoughSozai alert.
					if (itemData != null && LimitBreakFromItemNeedCount(baseFragments.Rank) <= itemData.Num) {
						bOk = true;
					}

					if (frags.Count >= 2) {
						bOk = true;
					}

					// 素材がMasterで指定の数足りない場合は選択不可
					if (bOk == false) {
						_thumb.SetInteractable(false);
						_thumb.AddAlert(ElementAlert.Alert.NotEnoughSozai);
					}

					// A default selection is applied only to a usable base, so a locked thumbnail
					// is never preselected.
					if (bOk && _defaultSelectSerialId == _thumb.serialId) {
						this.EnableTapEvent = false;
						_thumb.SetSelected(true, true);
						this.EnableTapEvent = true;
					}
				},
				oneFrameGenNum));
		}

		private uint GetLimitBreakItemId(Emblem _emblem)
		{
			uint itemId = 0;
			// Only Red, Blue and Green map to an item id; any other emblem leaves 0, and the
			// caller then checks the lookup result for null.
			switch (_emblem) {
			case (Emblem.Red):
				itemId = (uint)QmaEnums.FragmentsLimitBreakItemSetting.RedItemId;
				break;				
			case Emblem.Blue:
				itemId = (uint)QmaEnums.FragmentsLimitBreakItemSetting.BlueItemId;
				break;
			case Emblem.Green:
				itemId = (uint)QmaEnums.FragmentsLimitBreakItemSetting.GreenItemId;
				break;
			}
			return itemId;
		}

		private uint LimitBreakFromItemNeedCount(int _rank)
		{
			uint num = 0;
			// The required count is the LimitBreakNeedNum enum constant cast to uint, the same for
			// every rank.
			QmaEnums.FragmentsLimitBreakItemSetting fbreak = QmaEnums.FragmentsLimitBreakItemSetting.LimitBreakNeedNum;
			num = (uint)fbreak;

			return num;
		}

		public void GeneratePossessionsListForLimitBreakBase(ulong _defaultSelectSerialId)
		{
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}

			m_coroutine = StartCoroutine(CoGeneratePossessionsListForLimitBreakBase(_defaultSelectSerialId));
		}

		public IEnumerator CoSelectLimitBreakBase(
			ulong _defaultSelectSerialId,
			UnityAction<ulong> _onSelect, 
			 UnityAction<ulong> _onLongTap)
		{
			yield return null;
		}

		/// <summary>
		/// 獲得済みリストの生成 術型限界突破 素材
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForLimitBreakSozai(ulong _baseSerialId, List<ulong> _defaultSelectedIdList)
		{

			// Stays 0 if the base serial is not in the cache, and the filter below then keeps only
			// fragments whose FragmentsId is 0.
			uint baseFragmentsId = 0;
			QmaFragmentsData baseFragments = ResponseCacheBase<FragmentsCache>.Instance.Find(_baseSerialId);
			if (baseFragments != null) {
				baseFragmentsId = baseFragments.FragmentsId;
			}

			List<QmaFragmentsData> generateDataList = 
				ResponseCacheBase<FragmentsCache>.Instance.List;
			// Keeps only other copies of the base: the base serial itself and every fragment with
			// a different FragmentsId are removed.
			generateDataList.RemoveAll(delegate(QmaFragmentsData _data)
			{
				if (_data.SerialId == _baseSerialId) 
				{
					return true;
				}

				if (_data.FragmentsId != baseFragmentsId) {
					return true;
				}

				return false;
			});
			generateDataList.Sort(
				(Comparison<QmaFragmentsData>)SortFragmentsFunc.CompositionSozaiDefault);

			// Makes sure the item thumbnails are built exactly once: in the first callback when
			// fragments exist, otherwise after generation ends.
			bool bCreated = false;

			// The three limit-break items are looked up once before generation, and the same
			// results serve both places where item thumbnails are built.
			var red = ResponseCacheBase<ItemCache>.Instance.Find((uint)QmaEnums.FragmentsLimitBreakItemSetting.RedItemId);
			var blue = ResponseCacheBase<ItemCache>.Instance.Find((uint)QmaEnums.FragmentsLimitBreakItemSetting.BlueItemId);
			var green = ResponseCacheBase<ItemCache>.Instance.Find((uint)QmaEnums.FragmentsLimitBreakItemSetting.GreenItemId);

			yield return StartCoroutine(CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					if (bCreated == false) {
						CreateItemThumbnail(red, blue, green, baseFragments);
						bCreated = true;
					}

					_thumb.buttonState = FragmentsThumbnail.ButtonState.LimitBreakSozai;
					if (_defaultSelectedIdList.Contains(_thumb.serialId)) {
						this.EnableTapEvent = false;
						_thumb.SetSelected(true, true);
						this.EnableTapEvent = true;
					}
				},
				3));

			if (bCreated == false) {
				CreateItemThumbnail(red, blue, green, baseFragments);
			}
		}

		private void CreateItemThumbnail(
			QmaItemInstanceData _red,
			QmaItemInstanceData _blue,
			QmaItemInstanceData _green, 
			QmaFragmentsData _baseData)
		{
			// 限界突破素材にアイテムを足す
			if (_green != null && 0 < _green.Num) {
				// Masterに指定している個数より大きければ選択可
				if (_baseData.Detail.emblem == Emblem.Green &&
					LimitBreakFromItemNeedCount(_baseData.Rank) <= _green.Num) {
					ItemThumbnail thumb_g = Factory.CreateItemThumbnail(content);
					// 素材として使う用の見た目にボタンを設定
					thumb_g.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;
					thumb_g.SetFromInstance(_green);
					thumb_g.transform.SetAsFirstSibling();
					// SeLongTap is cleared on each item thumbnail before it joins the list.
					thumb_g.SeLongTap = null;
					AddThumbnail(thumb_g);
				}
			}

			// 限界突破素材にアイテムを足す
			if (_blue != null && 0 < _blue.Num) {
				if (_baseData.Detail.emblem == Emblem.Blue &&
					LimitBreakFromItemNeedCount(_baseData.Rank) <= _blue.Num) {
					ItemThumbnail thumb_b = Factory.CreateItemThumbnail(content);
					// 素材として使う用の見た目にボタンを設定
					thumb_b.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;				
					thumb_b.SetFromInstance(_blue);
					thumb_b.transform.SetAsFirstSibling();
					thumb_b.SeLongTap = null;
					AddThumbnail(thumb_b);
				}
			}

			// 限界突破素材にアイテムを足す
			if (_red != null && 0 < _red.Num) {
				if (_baseData.Detail.emblem == Emblem.Red &&
					LimitBreakFromItemNeedCount(_baseData.Rank) <= _red.Num) {
					ItemThumbnail thumb_r = Factory.CreateItemThumbnail(content);
					// 素材として使う用の見た目にボタンを設定
					thumb_r.buttonState = ItemThumbnail.ButtonState.LimitBrakeSozai;			
					thumb_r.SetFromInstance(_red);
					thumb_r.transform.SetAsFirstSibling();
					thumb_r.SeLongTap = null;
					AddThumbnail(thumb_r);
				}
			}
		}

		public void GeneratePossessionsListForLimitBreakSozai(ulong _baseSerialId, List<ulong> _defaultSelectedIdList)
		{
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}

			m_coroutine = StartCoroutine(CoGeneratePossessionsListForLimitBreakSozai(_baseSerialId, _defaultSelectedIdList));
		}

		public IEnumerator CoSelectLimitBreakSozai(
			ulong _baseSerialId, 
			List<ulong> _defaultSelectedIdList, 
			UnityAction<List<ulong>> _onSelect, 
			UnityAction<ulong> _onLongTap)
		{
			yield return null;
		}

		/// <summary>
		/// 獲得済みリストの生成 武器術型合成 素材
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForWeaponFragmentsCombineSozai()
		{
			List<QmaFragmentsData> generateDataList = 
				ResponseCacheBase<FragmentsCache>.Instance.List;

			// No filtering or sorting here: every fragment in the cache list is shown in its
			// current order, three per frame.
			yield return CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					_thumb.buttonState = FragmentsThumbnail.ButtonState.WeaponCombineSozai;
				},
				3);
		}

		public void GeneratePossessionsListForWeaponFragmentsCombineSozai()
		{
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}

			m_coroutine = StartCoroutine(CoGeneratePossessionsListForWeaponFragmentsCombineSozai());
		}

		public IEnumerator CoSelectWeaponFragmentsCombineSozai(
			UnityAction<ulong> _onSelect, 
			UnityAction<ulong> _onLongTap)
		{
			// Re-initializes the list, builds the full list, then waits for a selection. The
			// selection callback reduces the selected serials to the first one, or 0 when nothing
			// is selected.
			Initialize();
			yield return CoGeneratePossessionsListForWeaponFragmentsCombineSozai();
			yield return CoSelect(false, (_tapped, _serialIds) => _onSelect(_serialIds.Count > 0 ? _serialIds[0] : 0), _onLongTap);
		}

		/// <summary>
		/// 獲得済みリストの生成 術型売却
		/// </summary>
		public IEnumerator CoGeneratePossessionsListForSell(List<ulong> _defaultSelectedIdList)
		{
			List<QmaFragmentsData> generateDataList = 
				ResponseCacheBase<FragmentsCache>.Instance.List;
			// IsFragmentsEquippedAnyOne returns Invalid for a fragment no character has equipped;
			// every fragment equipped by anyone is removed, so only unequipped fragments can be
			// sold.
			generateDataList.RemoveAll(delegate(QmaFragmentsData _data)
			{
				QmaEnums.CharaId charaId = ResponseCacheBase<CharacterCache>.Instance.IsFragmentsEquippedAnyOne(_data.SerialId);
				if (charaId == QmaEnums.CharaId.Invalid) {
					return false;
				}
				return true;
			});
			generateDataList.Sort(
				(Comparison<QmaFragmentsData>)SortFragmentsFunc.CompositionSozaiDefault);

			int oneFrameGenNum = 3;

			yield return CoGeneratePossessionsList(generateDataList,
				delegate (FragmentsThumbnail _thumb) 
				{
					_thumb.buttonState = FragmentsThumbnail.ButtonState.Sell;
					if (_defaultSelectedIdList.Contains(_thumb.serialId)) {
						this.EnableTapEvent = false;
						_thumb.SetSelected(true, true);
						this.EnableTapEvent = true;
					}
				},
				oneFrameGenNum);
		}

		public void GeneratePossessionsListForSell(List<ulong> _defaultSelectedIdList)
		{
			if (m_coroutine != null) {
				StopCoroutine(m_coroutine);
				m_coroutine = null;
			}

			m_coroutine = StartCoroutine(CoGeneratePossessionsListForSell(_defaultSelectedIdList));
		}

		/// <summary>
		/// 術型売却の選択
		/// </summary>
		public IEnumerator CoSelectSell(
			List<ulong> _defaultSelectedIdList, 
			int _selectMaxNum, 
			UnityAction<List<ulong>> _onSelect, 
			UnityAction<ulong> _onLongTap)
		{
			yield return null;
		}
	}
}
