/*
 * Prepares the character thumbnail list. The single default sort is registered only when the base
 * reports a first initialization. A long tap on an owned character pushes the "CharaEquip" scene
 * with that character's id; when it returns, the thumbnail is refreshed and
 * onReturnFromDetailEvent is raised. Filter flags and ascending order are reset on every call.
 */
using System.Collections;


using UnityEngine;
using UnityEngine.UI;


using UnityEngine.Events;

namespace Thumbnail
{
    public class CharacterThumbnailList : ThumbnailListBase
	{
		public enum SortType
		{
			None
		}


		public override bool Initialize(RectTransform _listParent = null)
		{
			bool hasInitialized = base.Initialize(_listParent);
			if (hasInitialized == true)
			{
				AddSort( new Sort
				{
					id   = (int)SortType.None,
					name = "デフォルト",
					func = SortCharacterFunc.Default,
				});
			}

			onLongTap.AddListener((_thumbnail) =>
			{
				//キャラ選択
				if( calledScene == null )
				{
					return;
				}

				CharacterThumbnail characterThumbnail = _thumbnail as CharacterThumbnail;
				// Thumbnails without instance data, or with an Invalid id, ignore the long tap.
				if( characterThumbnail.instanceData != null &&
                    characterThumbnail.instanceData.CharaId != QmaEnums.CharaId.Invalid)
				{

					Hashtable argData = new Hashtable();
					argData["chara"] = characterThumbnail.charaId;

					StartCoroutine(
						calledScene.co_scene_stack( "CharaEquip", argData,
									(_sceneData) =>
						{
							// Unity's overloaded null check also catches a thumbnail destroyed
							// while the pushed scene was open.
							if( characterThumbnail != null )
							{
								characterThumbnail.ReloadDataFromCurrentId();
								onReturnFromDetailEvent.Invoke(characterThumbnail);
							}
						}, null));
				}
			});


			SetFilterFlag(0);
			SetSortOrder(ThumbnailListSortMenu.SortOrder.Ascend);

			return hasInitialized;
        }
    }
}
