/*
 * Orders customize-item thumbnails by the ascending avatar id of their detail data.
 */
using UnityEngine;

namespace Thumbnail
{
	public static class SortCustomizeItemFunc
	{
		public static int Default( ThumbnailBase _baseThumb0, ThumbnailBase _baseThumb1)
		{
			var thumb0 = (CustomizeItemThumbnail)_baseThumb0;
			var thumb1 = (CustomizeItemThumbnail)_baseThumb1;

			int ret = thumb0.detailData.avatar_id.CompareTo(thumb1.detailData.avatar_id);
			if (ret != 0) return ret;

			return 0;
		}
	}
}
