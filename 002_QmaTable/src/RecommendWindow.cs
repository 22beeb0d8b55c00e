/*
 * Compares a character's current weapon and fragments with a recommended set and offers to apply
 * it. Initialized draws the current set under beforeRoot and the recommended set under afterRoot
 * through setThumbnail, passes both sets to afterStatus, and wires the decide button. The
 * recommendation takes the highest-scoring fragments and the highest-scoring weapon from the
 * caches among those no other character has equipped; the weapon must also match one of the
 * character's two equip categories. Pressing decide passes the recommended serials to the delegate
 * set with SetDecideButtonEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Thumbnail;
using TMPro;
using static ObjNullChecker;

public class RecommendWindow : MonoBehaviour
{
    [NotNull, SerializeField] private GameObject beforeRoot;
    [NotNull, SerializeField] private GameObject afterRoot;
    [NotNull, SerializeField] private AfterStatus afterStatus;
    [NotNull, SerializeField] private Button closeButton;
    [NotNull, SerializeField] private Button closeButton2;
    [NotNull, SerializeField] private Button decideButton;

    /// <summary>
    /// The recommended fragment list always has this many entries, padded with 0.
    /// </summary>
    private int SlotMax = 4;// かけらスロットの最大数


    public Button CloseButton
    {
        get
        {
            return closeButton;
        }
    }
    public Button CloseButton2
    {
        get
        {
            return closeButton2;
        }
    }

    /// <summary>
    /// Read when the button is clicked, so it may be set before or after Initialized.
    /// </summary>
    RecommendWindow.DecideButtonEvent decideButtonEvent;
    public void SetDecideButtonEvent( RecommendWindow.DecideButtonEvent _event )
    {
        decideButtonEvent = _event;
    }

    /// <summary>
    /// Receives the recommended weapon serial (0 when none was found) and the four fragment serials
    /// in slot order, with 0 for empty or locked slots.
    /// </summary>
    public delegate void DecideButtonEvent( ulong _weaponSerial, List<ulong> fragmentsSerial );

    public void Initialized(QmaEnums.CharaId _charaId)
    {
        var charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
        // If the character is not in the cache, nothing is drawn and the decide button keeps its
        // earlier listeners.
        if(charaInstanceData == null )
        {
            return;
        }

        // 表示
        List<ulong> beforeFragments = new List<ulong> {
                charaInstanceData.GetFragmentsSet().Fragments1Serial,
                charaInstanceData.GetFragmentsSet().Fragments2Serial,
                charaInstanceData.GetFragmentsSet().Fragments3Serial,
                charaInstanceData.GetFragmentsSet().Fragments4Serial};
        setThumbnail(beforeRoot, _charaId, charaInstanceData.EquipSet.EquipWeaponSerial, beforeFragments);


        // おすすめ
        List<ulong> afterFragmentsSerials = getRecommendFragments(_charaId);
        // Both helpers read the character from the cache again; the null check above is what makes
        // that lookup succeed.
        ulong afterWeaponSerial = getRecommendWeapon(_charaId);
        setThumbnail(afterRoot, _charaId, afterWeaponSerial, afterFragmentsSerials);


        // ステータス更新
        AfterStatus.equip_t befor;
        // Both sides of the comparison are built here. The before side copies the current fragment
        // set, and the after side is filled from the recommended list, whose indexes 0 to 3 exist
        // because getRecommendFragments always returns SlotMax entries.
        befor = new AfterStatus.equip_t();
        befor.wepon = charaInstanceData.EquipSet.EquipWeaponSerial;
        befor.fragments = new FragmentsSet(charaInstanceData.GetFragmentsSet());

        AfterStatus.equip_t after;
        after = new AfterStatus.equip_t();
        after.wepon = afterWeaponSerial;
        after.fragments = new FragmentsSet();
        after.fragments.Fragments1Serial = afterFragmentsSerials[0];
        after.fragments.Fragments2Serial = afterFragmentsSerials[1];
        after.fragments.Fragments3Serial = afterFragmentsSerials[2];
        after.fragments.Fragments4Serial = afterFragmentsSerials[3];

        afterStatus.SetNode(_charaId, befor, after);

        // 決定
        decideButton.onClick.RemoveAllListeners();
        decideButton.onClick.AddListener(() =>
        {
            if(decideButtonEvent != null )
            {
                decideButtonEvent(afterWeaponSerial, afterFragmentsSerials);
            }
        });
    }

    /// <summary>
    /// おすすめかけらを取得
    /// </summary>
    /// <returns></returns>
    public List<ulong> getRecommendFragments(QmaEnums.CharaId _charaId)
    {
        // Expects the character to be in the cache, since FragmentsSlot is read from the lookup
        // result without a check.
        List<ulong> recommend = new List<ulong>();
        var charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
        int fragmentsSlot = charaInstanceData.FragmentsSlot;

        //　総かけらリスト
        List<QmaFragmentsData> list = ResponseCacheBase<FragmentsCache>.Instance.List;

        // すでに装備中のかけら情報
        list.RemoveAll( (QmaFragmentsData _fragmentsData)=> {
            // Drops fragments that another character has equipped; the character's own fragments
            // stay as candidates.
            return isEquipFragments(_charaId, _fragmentsData.SerialId);
        });

        // 戦闘力でソート
        list.Sort((QmaFragmentsData _lhs, QmaFragmentsData _rhs) => {
            // Returning 1 when the left power is smaller puts higher power first. The order of
            // equal powers is not defined, because List.Sort is not stable.
            uint lp = ResponseCacheUtil.GetFragmentsFullPower( _lhs.SerialId );
            uint rp = ResponseCacheUtil.GetFragmentsFullPower( _rhs.SerialId );
            if (lp < rp)
            {
                return 1;
            }
            else if (lp > rp)
            {
                return -1;
            }
            return 0;
        });

        // Example: with FragmentsSlot 3 and five candidates the result is [c0, c1, c2, 0]; with
        // one candidate it is [c0, 0, 0, 0].
        for (int i = 0; i < SlotMax; ++i)
        {
            // スロットが解放されているか
            int slotIndex = i;
            if (slotIndex < fragmentsSlot)
            {
                if (list.Count > i)
                {
                    recommend.Add(list[i].SerialId);
                }
                else
                {
                    recommend.Add(0);
                }
            }
            else
            {
                recommend.Add(0);
            }
        }

        return recommend;
    }
    /// <summary>
    /// かけらを装備中か
    /// </summary>
    /// <param name="_charaId"></param>
    /// <param name="_serial"></param>
    /// <returns></returns>
    bool isEquipFragments(QmaEnums.CharaId _charaId, ulong _serial )
    {
        bool result = false;

        // Checks every character in the cache, not only the party deck, and skips the character
        // being recommended for.
        List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.List;
        for (int i = 0; i < deck.Count; ++i)
        {
            var charaInstance = deck[i];
            if (charaInstance.CharaId == _charaId)
            {
                continue;
            }

            int slotIndex = charaInstance.GetFragmentsSet().GetSlotIndex(_serial);
            // A negative slot index means the serial is not in that character's set.
            if( slotIndex <= -1 )
            {
                continue;
            }
            result = true;
            break;
        }
        return result;
    }
    /// <summary>
    /// おすすめ武器を取得
    /// </summary>
    /// <returns></returns>
    ulong getRecommendWeapon(QmaEnums.CharaId _charaId)
    {
        ulong result = 0;
        // Like the fragment version, this expects the character to be in the cache, since its
        // master detail is read in the filter.
        var charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
        //　総武器リスト
        List<QmaWeaponInstanceData> list = ResponseCacheBase<WeaponCache>.Instance.List;

        // すでに装備中の武器情報
        list.RemoveAll( (QmaWeaponInstanceData _weaponInstanceData) => {
            // Removed when another character holds the weapon, or when its category matches
            // neither equip_category1 nor equip_category2 of the character.
            if (isEquipWeapon(_charaId, _weaponInstanceData.SerialId))
            {
                return true;
            }
            if (_weaponInstanceData.Detail.equip_category != charaInstanceData.MasterDetail.equip_category1)
            {
                if (_weaponInstanceData.Detail.equip_category != charaInstanceData.MasterDetail.equip_category2)
                {
                    return true;
                }
            }

            return false;
        });

        // ステータス合計でソート
        list.Sort((QmaWeaponInstanceData _lhs, QmaWeaponInstanceData _rhs) => {
            // Sorted by total full status for this character in descending order, so list[0] is
            // the best candidate.
            uint l = ResponseCacheUtil.getWeaponTotalFullStatus(_lhs.SerialId, _charaId);
            uint r = ResponseCacheUtil.getWeaponTotalFullStatus(_rhs.SerialId, _charaId);
            if (l < r)
            {
                return 1;
            }
            else if (l > r)
            {
                return -1;
            }
            return 0;
        });

        // Returns 0 when no weapon passes the filter; this is the same value that marks an empty
        // slot in the fragment list.
        if( list.Count <= 0 )
        {
            return result;
        }
        
        result = list[0].SerialId;
        return result;
    }

    bool isEquipWeapon(QmaEnums.CharaId _charaId, ulong _serial)
    {
        bool result = false;

        List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.List;
        for (int i = 0; i < deck.Count; ++i)
        {
            var charaInstance = deck[i];
            if (charaInstance.CharaId == _charaId)
            {
                continue;
            }

            // Only an exact serial match in another character's equip set counts as equipped.
            if (charaInstance.EquipSet.EquipWeaponSerial != _serial)
            {
                continue;
            }
            result = true;
            break;
        }
        return result;
    }

    void setThumbnail(GameObject _root, QmaEnums.CharaId _charaId, ulong _weaponSerial, List<ulong> _fragmentsSerialList)
    {
        // 削除
        for (int i = _root.transform.childCount - 1; i >= 0; i--)
        {
            // DestroyImmediate removes a child at once and shifts later indexes, so the loop walks
            // backwards to keep the remaining indexes valid.
            var item = _root.transform.GetChild(i);
            DestroyImmediate(item.gameObject);
            item = null;
        }

        var mCharacterInstanceData = ResponseCacheBase<WeaponCache>.Instance.Find(_weaponSerial);
        // The weapon thumbnail is created first, so it comes before the fragment thumbnails under
        // _root.
        var thumbnail = Factory.CreateWeaponThumbnail(_root.transform);
        thumbnail.SetFromInstance(mCharacterInstanceData, _charaId);
        thumbnail.SetThumbnailSettings( ThumbnailSettings.WeponList );
        thumbnail.buttonState = WeaponThumbnail.ButtonState.View;

        // Lock state comes from the character's unlocked slot count, not from the serial list, so
        // a recommended 0 in a locked slot still shows as locked.
        var charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);
        int fragmentsSlot = charaInstanceData.FragmentsSlot;


        // かけらサムネイルの生成
        for ( int i = 0; i < _fragmentsSerialList.Count; ++i )
        {
            var slotId = i;
            var serial = _fragmentsSerialList[i];

            var fragmentsThumbnail = Factory.CreateFragmentsThumbnail(_root.transform);

            if (slotId >= fragmentsSlot)
            {
                //ロックスロットにしたとき、どの武器/かけらタイプでも共通の処理なので
                //この段階で必要なアイコンを引っ張ってくる処理はこちらで処理しました
                uint level = Utils.GetSlotOpenLevel(_charaId, slotId);
                // Locked slots show an alert with the level that opens that slot, taken from
                // Utils.GetSlotOpenLevel for this character and slot.
                fragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.LockedSlot;
                fragmentsThumbnail.SetAlert( Master.StringAccessor.GetFormat("THUMB_ALERT_OPEN_LEVEL", level) );
            }
            else if (serial <= 0)
            {
                // A serial of 0 shows an empty slot.
                fragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.Empty;
            }
            else
            {
                var fragmentsData = ResponseCacheBase<FragmentsCache>.Instance.Find(serial);
                fragmentsThumbnail.SetFromInstance(fragmentsData);
                fragmentsThumbnail.buttonState = FragmentsThumbnail.ButtonState.View;
            }

            // Every fragment thumbnail, whatever its state, uses the ThumbnailList settings, while
            // the weapon uses WeponList.
            fragmentsThumbnail.SetThumbnailSettings(ThumbnailSettings.ThumbnailList);
        }
    }
}
