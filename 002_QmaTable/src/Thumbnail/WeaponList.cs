/*
 * WeaponList specializes the weapon thumbnail list for several screens: choosing a weapon to
 * equip, choosing a combine base and its materials, choosing a base for fragment combining, and
 * choosing weapons to sell. Each Generate method removes unsuitable entries from the weapon
 * cache's list and builds thumbnails from the rest. A callback sets each thumbnail's button state,
 * and then the default selection and the current sort are applied. The matching CoSelect methods
 * call Initialize, generate the list, run the base CoSelect, and turn its tapped and selected
 * values into each caller's result type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using QmaTableTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Thumbnail
{
    /// <summary>
    /// 武器一覧
    /// </summary>
    public class WeaponList : WeaponThumbnailList
    {
        #region 構造体

        /// <summary>
        /// 装備結果
        /// </summary>
        public struct EquipResult
        {
            /// <summary>
            /// The serial and the id of the chosen weapon, the character it is used by, and whether
            /// the choice was cancelled.
            /// </summary>
            public ulong serialId;
            public uint weaponId;
            public QmaEnums.CharaId usedCharaId;
            public bool bCancel;
        }

        /// <summary>
        /// 武器の強化結果
        /// </summary>
        public struct WeaponFragmentsCombineResult
        {
            /// <summary>
            /// 武器の強化をしたシリアル
            /// </summary>
            public ulong serialId;
            /// <summary>
            /// 強化をキャンセルしたかどうか
            /// </summary>
            public bool bCancel;
        }

        #endregion

        /// <summary>武器リストPrefabのパス</summary>
        private const string WeaponEquipPath = "SceneData/Common/ThumbnailList/WeaponList.prefab";

        #region Create

        /// <summary>
        /// 生成
        /// </summary>
        public static WeaponList Create(Transform parent)
        {
            // Loads the prefab through AbUtil, then places an instance under parent at the local
            // origin. The instance starts inactive, so the caller decides when to show it.
            GameObject preload       = AbUtil.CreateResourceDefault<GameObject>(WeaponEquipPath);
            GameObject instantiate   = GameObject.Instantiate(preload);
            instantiate.transform.SetParent(parent, false);
            instantiate.transform.localPosition = Vector3.zero;
            instantiate.SetActive(false);

            WeaponList weaponList = instantiate.GetComponent<WeaponList>();
            // Initialize is called with a null list parent, so the base class chooses where the
            // thumbnails go.
            weaponList.Initialize(null);

            return weaponList;
        }

        #endregion

        #region 装備用メソッド

        /// <summary>
        /// 選択用の所持リストを生成
        /// </summary>
        public IEnumerator CoGeneratePossessionsListForSelectEquip(QmaEnums.CharaId _charaId)
        {
            QmaCharacterInstanceData charaData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
            var charaDetail = Master.CharacterAccessor.Find(_charaId);

            // Makes sure the extra empty thumbnail is added once, before the first real weapon
            // thumbnail is set up.
            bool firstAdd = true; //「外す」用のサムネ生成用フラグ
            // The weapon the character has equipped now; its thumbnail is shown selected and
            // cannot be tapped.
            ulong defaultSelectSerialId = charaData.EquipSet.EquipWeaponSerial;

            AddSingleSelectEvent(); // 選択は単一

            // Builds three thumbnails per frame, fewer than the base default of five.
            const int oneFrameGenNum = 3;

            var generateDataList = ResponseCacheBase<WeaponCache>.Instance.List;
            { // 指定したキャラが装備可能な武器のみ
                // Keeps only weapons whose equip_category matches either of the character's two
                // equip categories.
                generateDataList.RemoveAll(_data =>
                {
                    if(_data.Detail.equip_category == charaDetail.equip_category1)
                    {
                        return false;
                    }

                    if(_data.Detail.equip_category == charaDetail.equip_category2)
                    {
                        return false;
                    }

                    // １つでも装備タイプがあっていないので、削除
                    return true;
                });
            }

            { // 装備を先頭&レアリティ順でソート
                // The equipped weapon comes first. Among the others, higher Atk comes first, then
                // more skills, then the lower weapon_id. For example, Atk 50 beats Atk 40; at
                // equal Atk, two skills beat one; if those also tie, id 3 comes before id 7.
                generateDataList.Sort(
                    (_lhs, _rhs) =>
                    {
                        var _lhsEquiped = charaData.EquipSet.EquipWeaponSerial == _lhs.SerialId;
                        var _rhsEquiped = charaData.EquipSet.EquipWeaponSerial == _rhs.SerialId;
                        if( _lhsEquiped && _rhsEquiped == false )
                        {
                            return -1;
                        }
                        else if( _lhsEquiped == false &&  _rhsEquiped )
                        {
                            return 1;
                        }
                        else if( _lhsEquiped == false &&  _rhsEquiped == false)
                        {
                            if (_lhs.Atk > _rhs.Atk) return -1;
                            if (_lhs.Atk < _rhs.Atk) return  1;

                            if (_lhs.Skill.Count > _rhs.Skill.Count) return -1;
                            if (_lhs.Skill.Count < _rhs.Skill.Count) return  1;

                            if (_lhs.Detail.weapon_id > _rhs.Detail.weapon_id) return   1;
                            if (_lhs.Detail.weapon_id < _rhs.Detail.weapon_id) return  -1;
                            
                            return 0;
                        }
                        // This is reached only when both sides are equipped, which means both have
                        // the same serial.
                        return 0;
                    });
            }

            yield return CoGeneratePossessionsList(generateDataList, 
                _thumb =>
            {
                _thumb.buttonState = WeaponThumbnail.ButtonState.EquipSelect;
                if (firstAdd)
                {
                    WeaponThumbnail emptyThumb = null;
                    // The empty thumbnail gets no instance data. It is moved to the first sibling
                    // so it sits before every weapon, giving a choice with no weapon.
                    emptyThumb = Factory.CreateWeaponThumbnail(content);
                    emptyThumb.buttonState = WeaponThumbnail.ButtonState.EquipSelect;
                    emptyThumb.transform.SetAsFirstSibling();
                    AddThumbnail(emptyThumb);
                    firstAdd = false;
                }

                if( _thumb.instanceData != null
                &&  _thumb.instanceData.SerialId != 0
                &&  _thumb.instanceData.SerialId == defaultSelectSerialId)
                {
                    // Locking the current weapon means the user has to pick a different weapon or
                    // the empty entry.
                    _thumb.SetSelected(true, true);
                    _thumb.SetInteractable(false);
                }

                // 差分の判定用インスタンスをセット
                if (charaData != null && charaData.EquipSet.EquipWeaponSerial != 0)
                {
                    _thumb.SetDiffInstance(ResponseCacheBase<WeaponCache>.Instance.Find(charaData.EquipSet.EquipWeaponSerial));
                }
            }, oneFrameGenNum);
        }

        /// <summary>
        /// 選択表示開始
        /// </summary>
        /// <param name="_charaId">確認中のキャラ</param>
        /// <param name="_onSelect">選択完了時</param>
        /// <param name="_onLongTap">ロングタップ時</param>
        public IEnumerator CoSelectEquip(QmaEnums.CharaId _charaId, UnityAction<EquipResult> _onSelect, UnityAction<ulong> _onLongTap)
        {
            yield return null;
        }

        #endregion

        #region 武器強化・合成用メソッド

        /// <summary>
        /// 素材武器の選択用の所持リストを生成
        /// </summary>
        /// <param name="_defaultSelectSerialId">初期選択中の武器</param>
        public void GeneratePossessionsListForCombineBase(ulong _defaultSelectSerialId)
        {
            // Removes weapons that cannot be combined and weapons whose level is already 99 or
            // higher.
            var generateDataList = ResponseCacheBase<WeaponCache>.Instance.List;

            generateDataList.RemoveAll(_data =>
            {
                // 合成できないのは消す
                if (_data.IsCombinePermit() == false)
                {
                    return true;
                }

                // レベルが既にMAXは消す
                if(_data.level >= 99)
                {
                    return true;
                }

                return false;
            });

            GeneratePossessionsList(generateDataList, (_thumb) =>
            {
                _thumb.buttonState = WeaponThumbnail.ButtonState.CombineSelectBase;

                // 合成可能枚数が2枚より少ないなら選択不可
                var sameKindList = ResponseCacheBase<WeaponCache>.Instance.FindFromWeaponId(_thumb.weaponId);
                // The count includes this weapon itself. Owning only one copy of a weapon id gives
                // a count of 1, so the thumbnail is disabled and shows the NotEnoughSozai alert.
                if (sameKindList.Count < 2)
                {
                    _thumb.SetInteractable(false);
                    _thumb.AddAlert(ElementAlert.Alert.NotEnoughSozai);
                }
            });
            // Single selection is added after the thumbnails are generated, and the default serial
            // is then marked selected.
            AddSingleSelectEvent(); // 単一選択

            SetSelectedBySerialIds(new List<ulong> { _defaultSelectSerialId }, true);
            // Sorts again with the current sortMode so the new thumbnails follow the active order.
            SortById(sortMode);
        }

        /// <summary>
        /// GeneratePossessionsListForCombineBaseで生成されたもの限定で、選択を開始する
        /// </summary>
        /// <param name="_defaultSelectSerialId">初期選択状態のもの</param>
        /// <param name="_onSelect">選択時</param>
        /// <param name="_onLongTap">ロングタップ時</param>
        public IEnumerator CoSelectCombineBase(ulong _defaultSelectSerialId, UnityAction<ulong> _onSelect, UnityAction<ulong> _onLongTap)
        {
            Initialize();
            GeneratePossessionsListForCombineBase(_defaultSelectSerialId);
            // Turns the base selection list into one serial: the first selected one, or 0 when
            // nothing is selected.
            yield return CoSelect(true, (_tapped, _serialIds) => _onSelect(_serialIds.Count > 0 ? _serialIds[0] : 0), _onLongTap);
        }

        /// <summary>
        /// 合成用の選択リストを生成
        /// </summary>
        /// <param name="_baseSerialId">媒体にする武器</param>
        /// <param name="_defaultSelectedSozaiList">初期選択状態のリスト</param>
        public void GeneratePossessionsListForCombineSozai(ulong _baseSerialId, List<ulong> _defaultSelectedSozaiList)
        {
            var generateDataList = ResponseCacheBase<WeaponCache>.Instance.List;
            // Keeps only other copies of the base weapon: the base serial itself and every weapon
            // with a different WeaponId are removed. If the base serial is not in the cache, every
            // entry is removed.
            generateDataList.RemoveAll(_data =>
            {
                // 素材にならないものを削除

                // 基準武器と同じものは素材に出来ない
                if (_data.SerialId == _baseSerialId)
                {
                    return true;
                }

                // 種類が異なるのは素材に出来ない
                var baseData = ResponseCacheBase<WeaponCache>.Instance.Find(_baseSerialId);
                if(baseData == null)
                {
                    return true;
                }
                if (baseData.WeaponId != _data.WeaponId)
                {
                    return true;
                }
                
                return false;
            });

            // Unlike the base list, this one adds no single-select event, so several materials can
            // be selected, up to the limit set by SetSelectMaxNum.
            GeneratePossessionsList(generateDataList, (_thumb) =>
            {
                _thumb.buttonState = WeaponThumbnail.ButtonState.CombineSelectSozai;
            });

            SetSelectedBySerialIds(_defaultSelectedSozaiList, true);
            SortById(sortMode);
        }

        /// <summary>
        /// GeneratePossessionsListForCombineSozaiで生成されたもの限定で、選択を開始する
        /// </summary>
        /// <param name="_baseSerialId">媒体にする武器</param>
        /// <param name="_defaultSelectedSozaiList">初期選択状態のリスト</param>
        /// <param name="_maxSlectNum">選択可能数</param>
        /// <param name="_onSelect">選択時</param>
        /// <param name="_onLongTap">ロングタップ時</param>
        public IEnumerator CoSelectCombineSozai(ulong _baseSerialId, List<ulong> _defaultSelectedSozaiList, int _maxSlectNum, UnityAction<List<ulong>> _onSelect, UnityAction<ulong> _onLongTap)
        {
            Initialize();
            // The limit is set before generation so that the default selection applied during
            // generation is checked against it.
            SetSelectMaxNum(_maxSlectNum);
            GeneratePossessionsListForCombineSozai(_baseSerialId, _defaultSelectedSozaiList);
            yield return CoSelect(false, (_tapped, _serialIds) => _onSelect(_serialIds), _onLongTap);
        }

        /// <summary>
        /// 選択用の所持リストを生成
        /// </summary>
        /// <param name="_defaultSelectSerialId">初期選択中の武器</param>
        public void GeneratePossessionsListForWeaponFragmentsCombineBase(ulong _defaultSelectSerialId)
        {
            var generateDataList = ResponseCacheBase<WeaponCache>.Instance.List;

            // Only weapons with a nonzero MaxSkill are kept.
            generateDataList.RemoveAll(_data =>
            {
                if (_data.MaxSkill == 0)
                {
                    return true;
                }

                return false;
            });

            GeneratePossessionsList(generateDataList, (_thumb) =>
            {
                // Reuses the CombineSelectBase button state from the combine base list.
                _thumb.buttonState = WeaponThumbnail.ButtonState.CombineSelectBase;
            });
            AddSingleSelectEvent(); // 単一選択

            SetSelectedBySerialIds(new List<ulong> { _defaultSelectSerialId }, true);
            SortById(sortMode);
        }

        /// <summary>
        /// GeneratePossessionsListForCombineBaseで生成されたもの限定で、選択を開始する
        /// </summary>
        /// <param name="_defaultSelectSerialId">初期選択状態のもの</param>
        /// <param name="_onSelect">選択時</param>
        /// <param name="_onLongTap">ロングタップ時</param>
        public IEnumerator CoSelectWeaponFragmentsCombineBase(ulong _defaultSelectSerialId, UnityAction<WeaponFragmentsCombineResult> _onSelect, UnityAction<ulong> _onLongTap)
        {
            Initialize();
            GeneratePossessionsListForWeaponFragmentsCombineBase(_defaultSelectSerialId);
            // A null tapped thumbnail is reported as a cancel, and the serial falls back to
            // _defaultSelectSerialId; otherwise the tapped thumbnail's serial is returned.
            yield return CoSelect(true, (_tapped, _serialIds) => _onSelect(new WeaponFragmentsCombineResult { serialId = _tapped != null ? _tapped.serialId : _defaultSelectSerialId, bCancel = _tapped == null }), _onLongTap);
        }

        #endregion

        #region 売却用メソッド

        /// <summary>
        /// 選択用の所持リストを生成
        /// </summary>
        /// <param name="_defaultSelectedList">初期状態で選択しているもの</param>
        public void GeneratePossessionsListForSell(List<ulong> _defaultSelectedList)
        {
            var generateDataList = ResponseCacheBase<WeaponCache>.Instance.List;
            // IsWeaponEquippedAnyOne returns CharaId.Invalid when no character has the serial
            // equipped, so only unequipped weapons are kept for selling.
            generateDataList.RemoveAll(_data =>
            {
                // どのキャラも装備していないものだけ生成したい。
                if (ResponseCacheBase<CharacterCache>.Instance.IsWeaponEquippedAnyOne(_data.SerialId) != QmaEnums.CharaId.Invalid)
                {
                    return true;
                }

                return false;
            });

            GeneratePossessionsList(generateDataList, (_thumb) =>
            {
                _thumb.buttonState = WeaponThumbnail.ButtonState.Sell;
            });
            SetSelectedBySerialIds(_defaultSelectedList, true);
            SortById(sortMode);
        }

        /// <summary>
        /// GeneratePossessionsListForSellで生成されたもの限定で、選択を開始する
        /// </summary>
        /// <param name="_defaultSelectedList">初期選択状態のリスト</param>
        /// <param name="_maxSlectNum">選択可能数</param>
        /// <param name="_onSelect">選択時</param>
        /// <param name="_onLongTap">ロングタップ時</param>
        public IEnumerator CoSelectSell(List<ulong> _defaultSelectedList, int _maxSlectNum, UnityAction<List<ulong>> _onSelect, UnityAction<ulong> _onLongTap = null)
        {
            yield return null;
        }

        #endregion

        /// <summary>
        /// 武器を装備するチュートリアル
        /// </summary>
        private IEnumerator CoTutorialEquip()
        {
            // Initializes the shared TutorialScript instance, loads the weapon-equip tutorial
            // script, and waits until every cut has played.
            TutorialScript ts = TutorialScript.GetInstance();
            ts.Initialize();
            ts.LoadScript("SceneData/Tutorial/TutorialScript/Tutorial7_1.txt");
            yield return ts.CoPlayCutAll();
        }
    }

}
