/*
 * Shows a single reward thumbnail. SetReward first destroys every child under both roots, then
 * looks up the master record for the id and builds a matching thumbnail in the Get state.
 * Fragments go under the fragment root; avatars, weapons and items go under the reward parent.
 * SetNum sets the count only when the current thumbnail is an item thumbnail.
 */
using UnityEngine;
using QmaEnums;

public class RewardPrefab : MonoBehaviour
{
	private const IconUtility.IconSize REWARD_ICON_SIZE = IconUtility.IconSize.Medium;

	[ObjNullChecker.NotNull, SerializeField]
	private RectTransform m_transformRewardParent = null;

	[ObjNullChecker.NotNull, SerializeField]
	private RectTransform m_transformFragmentRoot = null;

	private Thumbnail.ThumbnailBase _thumbnailBase;

	public void SetReward(QmaEnums.ItemCategory itemCategory, uint id)
	{
		ClearRewardBody();

		// Categories other than these four create nothing, and _thumbnailBase keeps its earlier
		// value.
		switch (itemCategory)
		{
			case ItemCategory.Fragments:
				QmaTableTypes.FragmentsDetail fragmentsDetail = Master.FragmentsAccessor.Find(id);
				Thumbnail.FragmentsThumbnail fragmentsThumbnail = Thumbnail.Factory.CreateFragmentsThumbnail(m_transformFragmentRoot, Thumbnail.Factory.ThumbnailSize.Normal);
				fragmentsThumbnail.buttonState = Thumbnail.FragmentsThumbnail.ButtonState.Get;
				fragmentsThumbnail.SetFromDetail(fragmentsDetail);
				// Only the fragment thumbnail hides its name here.
				fragmentsThumbnail.thumbnailNameVisible = false;
				_thumbnailBase = fragmentsThumbnail;
				break;
			case ItemCategory.Avatar:
				QmaTableTypes.AvatarItemDetail avtarItemDetail = Master.AvatarItemAccessor.Find(id);
				Thumbnail.CustomizeItemThumbnail customize_thunbnail = Thumbnail.Factory.CreateCustomizeItemThumbnail(m_transformRewardParent);
				customize_thunbnail.state = Thumbnail.CustomizeItemThumbnail.State.Get;
				customize_thunbnail.SetFromDetail(avtarItemDetail);
				_thumbnailBase = customize_thunbnail;
				break;
			case ItemCategory.Weapon:
				QmaTableTypes.WeaponDetail weaponDetail = Master.WeaponAccessor.Find(id);
				Thumbnail.WeaponThumbnail weapon_thunbnail = Thumbnail.Factory.CreateWeaponThumbnail(m_transformRewardParent);
				weapon_thunbnail.buttonState = Thumbnail.WeaponThumbnail.ButtonState.Get;
				weapon_thunbnail.SetFromDetail(weaponDetail);
				_thumbnailBase = weapon_thunbnail;
				break;
			case ItemCategory.Item:
				QmaTableTypes.ItemDetail itemDetail = Master.ItemAccessor.Find(id);
				Thumbnail.ItemThumbnail item_thunbnail = Thumbnail.Factory.CreateItemThumbnail(m_transformRewardParent);
				item_thunbnail.buttonState = Thumbnail.ItemThumbnail.ButtonState.Get;
				// The item thumbnail is set from the record's item_id rather than from the id
				// passed in.
				item_thunbnail.SetItem(itemDetail.item_id);
				_thumbnailBase = item_thunbnail;
				break;
		}
	}
	public void SetNum(uint num)
	{
		Thumbnail.ItemThumbnail item_thunbnail = _thumbnailBase as Thumbnail.ItemThumbnail;
		if(item_thunbnail != null)
		{
			item_thunbnail.itemNum = num;
		}
	}

	void Start()
	{
	}

	private void ClearRewardBody()
	{
		// Destroy takes effect at the end of the frame, so removing children while enumerating
		// them does not disturb the loop.
		foreach (Transform transform in m_transformRewardParent)
		{
			Destroy(transform.gameObject);
		}

		foreach (Transform transform in m_transformFragmentRoot)
		{
			Destroy(transform.gameObject);
		}
	}
}
