/*
 * Orders character thumbnails by ascending character id, with no further tie-break.
 */
using UnityEngine;

namespace Thumbnail
{
	public static class SortCharacterFunc
	{
		public static int Default( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (CharacterThumbnail)_baseThumb0;
			var thumb1 = (CharacterThumbnail)_baseThumb1;

			int ret = thumb0.charaId.CompareTo(thumb1.charaId);
			if (ret != 0) return ret;

			return 0;
		}
	}
}
