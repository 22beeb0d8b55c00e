/*
 * Builds the character thumbnail grid used for party editing from master character data and the
 * cached owned-character data. Each public entry point picks and orders a list of character ids,
 * and one thumbnail per id is then created under content. Owned characters are filled from their
 * instance data and unowned ones from master detail. The full-list variant sorts and builds its
 * own thumbnails with dragging off and names shown. The feature and deck variants pass their lists
 * to GeneratePossessionsList, which applies the drag flags and turns on long-tap follow.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;


using UnityEngine.Events;

using Thumbnail;

namespace Thumbnail
{
	/// <summary>
	/// キャラクター一覧
	/// </summary>
	public class CharacterList : CharacterThumbnailList
	{
		public CharacterList()
		{

		}

		/// <summary>
		/// Shared builder for the filtered and deck lists: existing thumbnails are cleared first,
		/// so a repeated call replaces the grid rather than appending to it. _isDrag controls both
		/// swap-on-drag-end for the list and dragging on each thumbnail, and the two axis flags are
		/// passed to every thumbnail unchanged.
		/// </summary>
		private void GeneratePossessionsList(List<QmaEnums.CharaId> _characters, bool _isDrag, bool _dragFreezeAxizX, bool _dragFreezeAxizY)
		{
			ClearThumbnail();

			SetEnableDragEndSwap(_isDrag);

			for (int i = 0; i < _characters.Count; i++)
			{
				QmaTableTypes.CharacterDetail detail = Master.CharacterAccessor.Find(_characters[i]);

				CharacterThumbnail thumbnail = Factory.CreateCharacterThumbnail(content);
				thumbnail.SetDragEnable(_isDrag, _dragFreezeAxizX, _dragFreezeAxizY);
				AddThumbnail(thumbnail);

				// A cached instance means the character is owned; without one the thumbnail falls
				// back to the master detail looked up above.
				QmaCharacterInstanceData instance = ResponseCacheBase<CharacterCache>.Instance.Find(_characters[i]);
				if (instance != null)
				{
					thumbnail.SetFromInstanceData(instance);
				}
				else
				{
					thumbnail.SetFromDetail(detail);
				}

				thumbnail.SetLongTapFollowInteractable(true);

				thumbnail.buttonState = (CharacterThumbnail.ButtonState.PartyEdit);
			}
		}

		/// <summary>
		/// パーティ編集用に全キャラクターの一覧を作成する(デッキのキャラクターが先頭)
		/// </summary>
		public void GeneratePossessionsListForPartyEdit(float _scaleX = 1.0f, float _scaleY = 1.0f, float _scaleZ = 1.0f)
		{
			List<QmaEnums.CharaId> characters = Master.CharacterAccessor.GetSortCharaEnums();

			//キャラクター数
			int charaCount = 0;
			// Counts every enum value except Invalid. The count is used only as the offset that
			// pushes unowned characters behind owned ones in the sort below.
			foreach (QmaEnums.CharaId charaId in Enum.GetValues(typeof(QmaEnums.CharaId)))
			{
				if (charaId == QmaEnums.CharaId.Invalid)
				{
					continue;
				}
				charaCount++;
			}

			// Each side gets one integer key. A deck member gets DeckPosition minus 5, computed in
			// uint and cast back to int, so in the default unchecked context position 1 becomes -4
			// and position 5 becomes 0. Other owned characters use sort_id, and unowned ones use
			// sort_id plus the character count, so sort_id 3 with 30 characters gives 33.
			characters.Sort((_lhs, _rhs) =>
			{
				QmaCharacterInstanceData instanceLhs = ResponseCacheBase<CharacterCache>.Instance.Find(_lhs);
				QmaCharacterInstanceData instanceRhs = ResponseCacheBase<CharacterCache>.Instance.Find(_rhs);

				QmaTableTypes.CharacterDetail detailLhs = Master.CharacterAccessor.Find(_lhs);
				QmaTableTypes.CharacterDetail detailRhs = Master.CharacterAccessor.Find(_rhs);

				//デッキ内は先頭、未所持は末尾
				int orderLhs = (int)(instanceLhs != null
					? (instanceLhs.DeckPosition <= 0 ? detailLhs.sort_id : (uint)(instanceLhs.DeckPosition - 5))
					: detailLhs.sort_id + (uint)charaCount);
				int orderRhs = (int)(instanceRhs != null
					? (instanceRhs.DeckPosition <= 0 ? detailRhs.sort_id : (uint)(instanceRhs.DeckPosition - 5))
					: detailRhs.sort_id + (uint)charaCount);

				// Equal keys return 0, and List.Sort is not stable, so characters with the same
				// key may come out in any order.
				if (orderLhs < orderRhs)
				{
					return -1;
				}
				if (orderLhs > orderRhs)
				{
					return 1;
				}
				return 0;
			});

			ClearThumbnail();

			SetEnableDragEndSwap(false);

			for (int i = 0; i < characters.Count; i++)
			{
				QmaTableTypes.CharacterDetail detail = Master.CharacterAccessor.Find(characters[i]);

				CharacterThumbnail thumbnail = Factory.CreateCharacterThumbnail(content);
				thumbnail.SetDragEnable(false, false, false);
				AddThumbnail(thumbnail);

				QmaCharacterInstanceData instance = ResponseCacheBase<CharacterCache>.Instance.Find(characters[i]);
				if (instance != null)
				{
					thumbnail.SetFromInstanceData(instance);
					// Characters already in the deck keep their thumbnail but hide the equip
					// element.
					if (instance.DeckPosition > 0)
					{
						thumbnail.Equip.Visible = false;
					}
				}
				else
				{
					thumbnail.SetFromDetail(detail);
				}

				thumbnail.buttonState = (CharacterThumbnail.ButtonState.PartyEdit);
				thumbnail.thumbnailNameVisible = true;

				// Scale is applied to each thumbnail after it is created; the default of 1 on
				// every axis leaves it unchanged.
				thumbnail.transform.localScale = new Vector3(_scaleX, _scaleY, _scaleZ);
			}
		}

		/// <summary>
		/// パーティ編集用に指定特性のキャラクター一覧を作成する
		/// </summary>
		public void GeneratePossessionsListForPartyEdit(QmaEnums.CharaFeature _feature)
		{
			List<QmaEnums.CharaId> list = new List<QmaEnums.CharaId>();

			List<QmaEnums.CharaId> characters = Master.CharacterAccessor.GetSortCharaEnums();

			// Keeps the master sort order and only characters whose master feature_id equals
			// _feature, owned or not; dragging stays off for this list.
			for (int i = 0; i < characters.Count; i++)
			{
				if (Master.CharacterAccessor.Find(characters[i]).feature_id != _feature)
				{
					continue;
				}
				list.Add(characters[i]);
			}

			GeneratePossessionsList(list, false, false, false);
		}

		/// <summary>
		/// パーティ編集用にデッキのキャラクター一覧を作成する
		/// </summary>
		public void GeneratePossessionsDeckListForPartyEdit()
		{
			List<QmaEnums.CharaId> list = new List<QmaEnums.CharaId>();

			List<QmaCharacterInstanceData> deck = ResponseCacheBase<CharacterCache>.Instance.Deck;

			// Keeps the deck order from the cache. The call below enables dragging with the Y-axis
			// freeze flag set.
			for (int i = 0; i < deck.Count; i++)
			{
				QmaCharacterInstanceData instance = deck[i];
				list.Add(instance.CharaId);
			}

			GeneratePossessionsList(list, true, false, true);
		}

	}
}
