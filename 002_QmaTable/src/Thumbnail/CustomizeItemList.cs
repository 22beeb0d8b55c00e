/*
 * Lists the avatar parts the player owns as thumbnails for equipping on one character, limited to
 * the given positions. Both generators read the character from the cache and build the equipped id
 * for each position with GetEquippdList. They filter the cached parts by that list, position and
 * sex, then mark each thumbnail as equipped using IsAvatarItemEquippNow. The coroutine creates a
 * few thumbnails per frame, and the plain version creates them in one pass. Each can add an extra
 * thumbnail that has only its state set and is kept first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;


using UnityEngine;
using UnityEngine.UI;


using UnityEngine.Events;

namespace Thumbnail
{
	public class CustomizeItemList : CustomizeItemThumbnailList
	{
		public struct EquipResult
		{
			public bool bCancel;
			public UInt32 avatarId;
			public UInt32 acAvatarId;
			public QmaEnums.AvatarPos avatarPos;
		}

		const string PrefabPath = "SceneData/Common/ThumbnailList/CustomizeItemList.prefab";

		public CustomizeItemList()
		{
			
		}

		/// <summary>
		/// Loads and instantiates the prefab, and SetParent with false keeps its local transform
		/// instead of preserving world position. It returns inactive but already initialized, so
		/// the caller can generate lists and must activate it.
		/// </summary>
		public static CustomizeItemList Create(Transform parent)
		{
			GameObject resGo = AbUtil.CreateResourceDefault<GameObject>(PrefabPath);
			GameObject go = GameObject.Instantiate( resGo );

			go.transform.SetParent( parent, false );
			go.transform.localPosition = Vector3.zero;
			go.gameObject.SetActive(false);
			CustomizeItemList com = go.GetComponent<CustomizeItemList>();
			com.Initialize();

			return com;
		}

		public IEnumerator CoGeneratePossessionsListForEquip(QmaEnums.CharaId _charaId, QmaEnums.AvatarPos[] _dispAvatarPosArray)
		{
			var charaData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);

			List<UInt32> equippedList = GetEquippdList( charaData, _dispAvatarPosArray );


			bool firstAdd = true;


            AddSingleSelectEvent();

			//1フレーム辺りの処理数
			int oneFrameGenNum = 3;


			List<QmaAvatarPartsInstanceData> generateDataList = ResponseCacheBase<AvatarCache>.Instance.List;

			// Removes, in place from the list the cache property returned, every part that matches
			// one of three cases. The first is a part that is both equipped and the character's
			// default avatar. The second is a part whose position is not in _dispAvatarPosArray.
			// The third is a part whose sex is not All and differs from the character's sex.
			generateDataList.RemoveAll( (QmaAvatarPartsInstanceData _data) =>
				{
					if( equippedList.Contains( _data.AvatarId ) )
					{
						if( charaData.MasterDetail.default_avatar_id == _data.AvatarId )
						{
							//自分が生成されるのならば、残す。生成されない場合は消える
							return true;
						}
					}

					// FindIndex returns -1 when the part's position is not one of the displayed
					// ones.
					int index = Array.FindIndex( _dispAvatarPosArray, (QmaEnums.AvatarPos _pos) => { return _pos == _data.AvatarPos; } );
					if( index < 0 )
					{
						//	表示対象外のアバターなら非表示
						return true;
					}

					if( _data.MasterDetail.sex != QmaEnums.SexType.All )
					{
						//性別が違ったら非表示
						if( charaData.MasterDetail.sex != _data.MasterDetail.sex )
						{
							return true;
						}
					}

					return false;
				} );

			// Equipped parts come first. Parts that are not equipped follow in ascending master
			// avatar_id, for example 12 before 30.
			generateDataList.Sort( (_lhs, _rhs) =>
				{
					bool isLhsEquip = charaData.EquipSet.IsEquipAvatar( _lhs.AvatarId );
					bool isRhsEquip = charaData.EquipSet.IsEquipAvatar( _rhs.AvatarId );

					if( isLhsEquip && !isRhsEquip)
					{
						//左が装備になっている
						return -1;
					}
					if( !isLhsEquip && isRhsEquip)
					{
						//右が装備になっている
						return 1;
					}
					if( isLhsEquip && isRhsEquip)
					{
						//同時装備中
						return 0;
					}
					
					if( !isLhsEquip && !isRhsEquip)
					{
						//どちらも装備していない
						if( _lhs.MasterDetail.avatar_id < _rhs.MasterDetail.avatar_id )
						{
							//左のほうがIDが小さい
							return -1;
						}

						return 1;
					}			

					return 0;
				} );

			// Three thumbnails are built per frame and the callback runs once for each. On its
			// first call it adds the extra thumbnail and moves it to the first sibling, so that
			// thumbnail exists only if at least one part passed the filter.
			yield return CoGeneratePossessionsList(generateDataList, (_thumb) =>
				{
					if( firstAdd )
					{
						CustomizeItemThumbnail	item = null;

						item = Factory.CreateCustomizeItemThumbnail(content);
						item.state = CustomizeItemThumbnail.State.Select;
						item.transform.SetAsFirstSibling();

						AddThumbnail(item);	
						firstAdd = false;
					}

					_thumb.state = CustomizeItemThumbnail.State.Select;

					// Parts currently in the equipped list are shown selected and cannot be
					// clicked.
					if( equippedList.Contains( _thumb.avatarId ) )
					{
						_thumb.SetSelected( true, true );
						_thumb.SetInteractable( false );
					}

					// Uses the per-position check, so a part worn on both face and head counts as
					// equipped only under AllHead.
					if( IsAvatarItemEquippNow( charaData, _thumb.avatarPos, _thumb.avatarId ) )
					{
						_thumb.isEquipped = true;
					}
					else
					{
						_thumb.isEquipped = false;
					}
				} ,oneFrameGenNum );
		}

		public void GeneratePossessionsListForEquip(QmaEnums.CharaId _charaId, QmaEnums.AvatarPos[] _dispAvatarPosArray )
		{
			var charaData = ResponseCacheBase<CharacterCache>.Instance.Find(_charaId);

			List<UInt32> equippedList = GetEquippdList( charaData, _dispAvatarPosArray );


			List<QmaAvatarPartsInstanceData> generateDataList = ResponseCacheBase<AvatarCache>.Instance.List;

			// FindAll returns a new list, so the cache's list is left as it is. The predicate
			// keeps exactly what the RemoveAll above discards.
			generateDataList = generateDataList.FindAll( (QmaAvatarPartsInstanceData _data) =>
				{
					if( equippedList.Contains( _data.AvatarId ) )
					{
						if( charaData.MasterDetail.default_avatar_id == _data.AvatarId )
						{
							//自分が生成されるのならば、残す。生成されない場合は消える
							return false;
						}
					}

					int index = Array.FindIndex( _dispAvatarPosArray, (QmaEnums.AvatarPos _pos) => { return _pos == _data.AvatarPos; } );
					if( index < 0 )
					{
						//	表示対象外のアバターなら非表示
						return false;
					}

					if( _data.MasterDetail.sex != QmaEnums.SexType.All )
					{
						//性別が違ったら非表示
						if( charaData.MasterDetail.sex != _data.MasterDetail.sex )
						{
							return false;
						}
					}

					return true;
				} );

			GeneratePossessionsList( generateDataList, (_thumb) => {
					_thumb.state = CustomizeItemThumbnail.State.Select; 

					if( IsAvatarItemEquippNow( charaData, _thumb.avatarPos, _thumb.avatarId ) )
					{
						_thumb.isEquipped = true;
					}
					else
					{
						_thumb.isEquipped = false;
					}
				} );

            // The extra thumbnail is added only when at least one displayed position has a nonzero
            // equipped id. The listener captures the variable, which is assigned on the next
            // lines, and after every sort it moves that thumbnail back to index 0.
            if( 0 < equippedList.FindAll( (_id)=> { return _id != 0; } ).Count )
            {
            	CustomizeItemThumbnail removeButton = null;

	            onSortEnd.AddListener(() =>
	            {
	                removeButton.transform.SetSiblingIndex(0);
	            });

    	        removeButton = Factory.CreateCustomizeItemThumbnail(content);
        	    removeButton.state = CustomizeItemThumbnail.State.Select;

            	AddThumbnail(removeButton);
			}

			AddSingleSelectEvent();

			// Preselects the thumbnails whose item ids appear in the equipped list; zero entries
			// for empty positions are passed along too.
			SetSelectedByItemIds( equippedList, true );

			// Sorting runs last, after the onSortEnd listener is registered, so the extra
			// thumbnail ends up first.
			SortById(sortMode);

		}

		public IEnumerator CoSelectEquip( QmaEnums.CharaId _charaId, QmaEnums.AvatarPos[] _dispAvatarPosArray, UnityEngine.Events.UnityAction<EquipResult> _onSelect )
		{
			yield return null;
		}

		/// <summary>
		/// Answers whether _avatarId is the part currently worn at _avatarPos. Positions without a
		/// case return false.
		/// </summary>
		bool IsAvatarItemEquippNow( QmaCharacterInstanceData _charaData, QmaEnums.AvatarPos _avatarPos, UInt32 _avatarId )
		{
			bool result = false;

			// A part counts as full-head when it is nonzero and fills both face and head. With
			// FaceId and HeadId both 120, id 120 is true for AllHead and false for Face and Head.
			// With FaceId 120 and HeadId 88, id 120 is true only for Face.
			bool isFaceHead = (_avatarId != 0) && (_charaData.EquipSet.FaceId == _avatarId) && (_charaData.EquipSet.HeadId == _avatarId);

			switch( _avatarPos )
			{
				case QmaEnums.AvatarPos.Accessory1:
				{
					result = _charaData.EquipSet.AvtAcc1Id == _avatarId;
				}
				break;
				case QmaEnums.AvatarPos.Accessory2:
				{
					result = _charaData.EquipSet.AvtAcc2Id == _avatarId;
				}
				break;
				case QmaEnums.AvatarPos.Body:
				{
					result = _charaData.EquipSet.BodyId == _avatarId;
				}
				break;
				case QmaEnums.AvatarPos.AllHead:
				{
					result = isFaceHead;
				}
				break;
				case QmaEnums.AvatarPos.Face:
				{
					if( !isFaceHead )
					{
						result  = _charaData.EquipSet.FaceId == _avatarId;
					}
				}
				break;
				case QmaEnums.AvatarPos.Head:
				{
					if( !isFaceHead )
					{
						result = _charaData.EquipSet.HeadId == _avatarId;
					}
				}
				break;
			}

			return result;
		}

		/// <summary>
		/// Returns one id per entry of _positions, in the same order, with 0 for an empty slot or a
		/// position without a case. AllHead yields HeadId only when it is nonzero and equals
		/// FaceId: Head 120 and Face 120 give 120, while Head 120 and Face 88 give 0.
		/// </summary>
		List<UInt32> GetEquippdList( QmaCharacterInstanceData _charaData,  QmaEnums.AvatarPos[] _positions)
		{
			List<UInt32> equippdList = new List<UInt32>();

			for( int i=0; i<_positions.Length; i++ )
			{
				UInt32 avatarId = 0;

				switch(_positions[i])
				{
				case QmaEnums.AvatarPos.Accessory1:
					avatarId = _charaData.EquipSet.AvtAcc1Id;
					break;
				case QmaEnums.AvatarPos.Accessory2:
					avatarId = _charaData.EquipSet.AvtAcc2Id;
					break;
				case QmaEnums.AvatarPos.AllHead:
					avatarId = (_charaData.EquipSet.HeadId != 0 && _charaData.EquipSet.HeadId == _charaData.EquipSet.FaceId) ? _charaData.EquipSet.HeadId : (UInt32)0;
					break;
				case QmaEnums.AvatarPos.Body:
					avatarId = _charaData.EquipSet.BodyId;
					break;
				case QmaEnums.AvatarPos.Face:
					avatarId = _charaData.EquipSet.FaceId;
					break;
				case QmaEnums.AvatarPos.Head:
					avatarId = _charaData.EquipSet.HeadId;
					break;
				}

				equippdList.Add( avatarId );
			}

			return equippdList;
		}

	}
}
