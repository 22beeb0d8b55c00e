/*
 * WeaponThumbnailList is the base list for weapon thumbnails. Initialize adds an attack-range
 * filter and six sorts, opens the weapon detail scene on long tap, and applies the defaults: the
 * full attack range, sorted by Atk, descending. After every sort, equipped weapons are moved to
 * the front in character-id order, and the thumbnail with serial 0 goes before them.
 * CoGeneratePossessionsList builds one thumbnail per owned weapon, records which character equips
 * it, and runs the caller's setup callback. It spreads the work over several frames and fires
 * OnGeneratePossessionsListEndEvent at the end.
 */
using System.Collections;
using System.Collections.Generic;
using QmaTableTypes;
using UnityEngine;
using UnityEngine.Events;

namespace Thumbnail
{
    /// <summary>
    /// 武器サムネの一覧
    /// </summary>
    public class WeaponThumbnailList : ThumbnailListBase
    {
        public enum SortType
        {
            GetTime,   // 入手順
            SlotNum,   // 穴数
            Atk,
            Def,
            Tec,
            Hp,
        }

        public enum FilterFlag
        {
            AtkRange,
        }

        public enum Mode
        {
            Equip,          /// 装備用
            CombineBase,    /// 合成ベース選択用
            CombineSozai,   /// 合成素材選択用
        }

        /// <summary>
        /// The bounds are inclusive and start at 0 and uint.MaxValue, so the attack filter lets
        /// every weapon through until SetFilterAtkRangeValue narrows it.
        /// </summary>
        private uint m_filterAtkRangeMin;
        private uint m_filterAtkRangeMax = uint.MaxValue;

        /// <summary>武器の情報表示タイプ</summary>
        private WeaponInfoType m_infoType;
        /// <summary>
        /// Initialize removes all of this event's listeners, so callers have to subscribe after
        /// calling Initialize.
        /// </summary>
        private GeneratePossessionsListEndEvent m_onGeneratePossessionsListEndEvent = new GeneratePossessionsListEndEvent();

        public WeaponInfoType infoType
        {
            get { return m_infoType; }
            // Goes through SetInfoType, so the new type is also pushed to every existing
            // thumbnail.
            set { SetInfoType(value); }
        }

        public GeneratePossessionsListEndEvent OnGeneratePossessionsListEndEvent
        {
            get { return m_onGeneratePossessionsListEndEvent; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="_listParent">武器サムネを生成する親</param>
        public override bool Initialize(RectTransform _listParent = null)
        {
            bool b = base.Initialize(_listParent);

            // The filter and sorts are added only when the base Initialize returns true. The
            // listeners and defaults below are applied on every call.
            if (b)
            {
                AddFilter(new Filter
                {
                    name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Atk),
                    flagIndex = (int)FilterFlag.AtkRange,
                    func = FilterAtkRange,
                });

                AddSort(new Sort { id = (int)SortType.GetTime, name = Master.StringAccessor.Get("SORT_GET_TIME"), func = SortWeaponFunc.GetTime });
                AddSort(new Sort { id = (int)SortType.SlotNum, name = Master.StringAccessor.Get("SORT_WEAPON_HOLE"), func = SortWeaponFunc.SlotNum});
                AddSort(new Sort { id = (int)SortType.Atk, name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Atk), func = SortWeaponFunc.Atk });
                AddSort(new Sort { id = (int)SortType.Def, name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Def), func = SortWeaponFunc.Def });
                AddSort(new Sort { id = (int)SortType.Tec, name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Tec), func = SortWeaponFunc.Tec });
                AddSort(new Sort { id = (int)SortType.Hp, name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Hp), func = SortWeaponFunc.Hp });
            }

            onLongTap.AddListener(OnLongTapWeaponList);

            // After each sort, equipped thumbnails take sibling indices 0, 1, and so on, in order
            // of equipCharaId. For example, character ids 5 and 2 end up with id 2 at 0 and id 5
            // at 1, and everything else follows in its sorted order. The serial-0 thumbnail is
            // then moved before all of them.
            onSortEnd.AddListener(() =>
            {
                ThumbnailBase emptyThumb = null;
                List<WeaponThumbnail> equipedList = new List<WeaponThumbnail>();
                for (int i = 0; i < thumbnailList.Count; ++i)
                {
                    WeaponThumbnail thumb = thumbnailList[i] as WeaponThumbnail;
                    if (thumb.equipState == ElementEquip.EquipState.Used ||
                        thumb.equipState == ElementEquip.EquipState.UsedByOutOfParty ||
                        thumb.equipState == ElementEquip.EquipState.UsedByParty)
                    {
                        equipedList.Add(thumb);
                    }
                    else
                    {
                        // Only unequipped thumbnails are checked for serial 0, so the empty entry
                        // is found only if it reports no equip state.
                        if (thumb.serialId == 0)
                        {
                            emptyThumb = thumb;
                        }
                    }
                }

                // 装備中のものは、装備中のキャラをIDで並び替え
                equipedList.Sort((_thumb0, _thumb1) =>
                {
                    return (int)(_thumb0.equipCharaId) - (int)(_thumb1.equipCharaId);
                });

                for (int i = 0; i < equipedList.Count; ++i)
                {
                    equipedList[i].transform.SetSiblingIndex(i);
                }

                if (emptyThumb != null)
                {
                    emptyThumb.transform.SetAsFirstSibling();
                }
            });
            
            {// フィルタ・ソートのデフォルトを適用
                SetFilterAtkRangeValue(0, uint.MaxValue);
                SetFilterFlag((int)FilterFlag.AtkRange);
                SortById((int)SortType.Atk);
                SetSortOrder(ThumbnailListSortMenu.SortOrder.Descend);
            }

            // Clears this event's listeners during Initialize.
            m_onGeneratePossessionsListEndEvent.RemoveAllListeners();

            return b;
        }

        /// <summary>
        /// イベントを全て削除。
        /// </summary>
        public override void ClearEvents()
        {
            base.ClearEvents();
            // Registers the long-tap detail handler again after the base class clears events, so
            // long tap keeps opening the detail scene.
            onLongTap.AddListener(OnLongTapWeaponList);
        }

        /// <summary>
        /// ロングタップ時に武器詳細へ
        /// </summary>
        private void OnLongTapWeaponList(ThumbnailBase thumbnail)
        {
            if (calledScene == null) return;

            WeaponThumbnail _weaponThumb = thumbnail as WeaponThumbnail;
            // The empty entry has serial 0 and has no detail scene to open.
            if (_weaponThumb.serialId == 0)
                return;
            var userData = new Hashtable();
            userData["weaponSerialId"] = _weaponThumb.serialId;
            userData["weaponId"] = _weaponThumb.weaponId;
            StartCoroutine(calledScene.co_scene_stack("WeaponDetail",
                userData,
            _sceneData =>
                {
                    if (_weaponThumb != null)
                    {
                        // On return from the detail scene, re-reads the weapon from the cache by
                        // serial so the thumbnail shows its current data, then passes the
                        // thumbnail to onReturnFromDetailEvent.
                        var newData = ResponseCacheBase<WeaponCache>.Instance.Find(_weaponThumb.serialId);
                        _weaponThumb.SetFromInstance(newData, QmaEnums.CharaId.Invalid);
                        onReturnFromDetailEvent.Invoke(_weaponThumb);
                    }
                }));
        }

        #region Generate Thumbnails
        /// <summary>
        /// おまかせ武器で持っている一覧を生成
        /// </summary>
        /// <param name="generateDataList">所持している一覧</param>
        /// <param name="_thumbnailSettingFunc">生成したものに対して使われる追加処理</param>
        public void GeneratePossessionsList(List<QmaWeaponInstanceData> generateDataList, UnityAction<WeaponThumbnail> _thumbnailSettingFunc)
        {
            // Runs the coroutine to completion within this call, so its per-frame yields do not
            // actually wait for frames.
            var enumerator = CoGeneratePossessionsList(generateDataList, _thumbnailSettingFunc);
            while (enumerator.MoveNext()) { }
        }

        /// <summary>
        /// おまかせ武器で持っている一覧を生成
        /// </summary>
        /// <param name="generateDataList">所持している一覧</param>
        /// <param name="_thumbnailSettingFunc">生成したものに対して使われる追加処理</param>
        public IEnumerator CoGeneratePossessionsList(List<QmaWeaponInstanceData> generateDataList, UnityAction<WeaponThumbnail> _thumbnailSettingFunc, int oneFrameGenNum = 5)
        {
            // Existing thumbnails are cleared first, so each call replaces the list.
            ClearThumbnail();

            var dataList = generateDataList;

            if (dataList.Count == 0)
            {
                // An empty input reports 0 and ends without yielding; otherwise the count comes
                // from GetNumAll, which may include thumbnails added by the callback.
                m_onGeneratePossessionsListEndEvent.Invoke(dataList.Count);
                yield break;
            }

            int createCount = 0;

            for (int i = 0; i < dataList.Count; ++i)
            {
                // Entries with serial 0 are skipped, so the only serial-0 thumbnail is one a
                // callback adds itself.
                if (dataList[i].SerialId == 0) continue;
                var instanceData = dataList[i];
                var thumb = Factory.CreateWeaponThumbnail(content);
                AddThumbnail(thumb);
                thumb.SetFromInstance(instanceData, QmaEnums.CharaId.Invalid);

                bool equipped = false;
                bool inParty = false;
                // Checks every character. When several equip the same serial, equipCharaId ends up
                // as the last match in the list.
                for (int k = 0; k < ResponseCacheBase<CharacterCache>.Instance.List.Count; ++k)
                { // この武器を装備しているか？
                    var chara = ResponseCacheBase<CharacterCache>.Instance.List[k];
                    if (ResponseCacheBase<CharacterCache>.Instance.List[k].EquipSet.EquipWeaponSerial == thumb.serialId)
                    {
                        equipped = true;
                        thumb.equipCharaId = chara.CharaId;
                        var equipCharaId = ResponseCacheBase<CharacterCache>.Instance.List[k].CharaId;
                        var equipCharaIndex = ResponseCacheBase<CharacterCache>.Instance.Deck.FindIndex(_partyChara => _partyChara.CharaId == equipCharaId);
                        if (0 <= equipCharaIndex)
                        { // パーティにいるキャラが装備している
                            inParty = true;
                        }
                    }
                }

                // The callback runs after the instance data and equipping character are set, so it
                // can rely on them.
                _thumbnailSettingFunc(thumb);
                createCount++;
                // Yields after every oneFrameGenNum thumbnails. With the default of 5 and 12
                // weapons, it pauses after the 5th and the 10th.
                if (oneFrameGenNum <= createCount)
                {
                    createCount = 0;
                    yield return null;
                }
            }

            m_onGeneratePossessionsListEndEvent.Invoke(GetNumAll());
        }

        #endregion
        public void SetInfoType(WeaponInfoType _infoType)
        {
            if (m_infoType != _infoType)
            {
                // The stored value is only updated when it differs, and it is passed through
                // UtilsMath.Loop with bounds of 0 and the enum's member count minus one.
                m_infoType = (WeaponInfoType)UtilsMath.Loop(((int)_infoType), 0, System.Enum.GetValues(typeof(WeaponInfoType)).Length - 1);
            }

            // Runs even when the type is unchanged, so thumbnails created since the last call also
            // get the current type.
            for (int i = 0; i < thumbnailList.Count; ++i)
            {
                WeaponThumbnail thumbnail = thumbnailList[i] as WeaponThumbnail;
                thumbnail.infoType = m_infoType;
            }
        }

        /// <summary>
        /// フィルタ：攻撃力範囲
        /// </summary>
        private bool FilterAtkRange(ThumbnailBase thumbnailBase)
        {
            // Anything that is not a WeaponThumbnail fails the filter.
            WeaponThumbnail _thumb = thumbnailBase as WeaponThumbnail;
            if (_thumb == null)
            {
                return false;
            }
            // Atk is looked up for this serial together with its equipping character, and then
            // checked against the inclusive min and max bounds.
            uint _atk = ResponseCacheUtil.GetWeaponStatus(_thumb.serialId, _thumb.equipCharaId, ResponseCacheUtil.Status.Atk);
            return _atk >= m_filterAtkRangeMin && _atk <= m_filterAtkRangeMax;
        }
        public void SetFilterAtkRangeValue(uint min, uint max)
        {
            m_filterAtkRangeMin = min;
            m_filterAtkRangeMax = max;
            // Applies the filter again at once, so the new range takes effect without any further
            // call.
            UpdateFilter();
        }
    }
}
