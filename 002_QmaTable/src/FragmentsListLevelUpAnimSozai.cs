/*
 * Shows one material card in the training animation. SetSozaiFragments hides the placeholder card
 * and loads a thumbnail asynchronously. When the load completes, the thumbnail is fitted under
 * m_cardPos at that point's origin.
 */
using UnityEngine;
using static ObjNullChecker;

/// <summary>
/// 特訓演出の素材表示用
/// </summary>
public class FragmentsListLevelUpAnimSozai : MonoBehaviour
{
	//-----Noreference
	[SerializeField][NotNull] [Header("GameObjects")] private Transform m_cardPos;
	private Thumbnail.ElementIllust thumbnail;

	[SerializeField] [NotNull] private GameObject m_objCard;

	#region private
	#endregion

	#region public function
	public void SetSozaiFragments(QmaFragmentsData data) {
		m_objCard.SetActive(false);
		FragmentsThumbnailPrefub.CreateFragmentsNode(data,(_assetObj,_fragmentsData)=>
		{
			// SetParent without false keeps the world transform, so scale, position and size are
			// reset afterwards to sit at the anchor.
			_assetObj.transform.SetParent(m_cardPos);
			_assetObj.SetActive(true);
			_assetObj.transform.localScale = new Vector3(1,1,1);
			_assetObj.transform.localPosition = new Vector2(0f,0f);
			_assetObj.GetComponent<RectTransform>().sizeDelta = new Vector2(0f,0f);
			FragmentsThumbnailPrefub prefab = _assetObj.GetComponent<FragmentsThumbnailPrefub>();
			prefab.ResetFragmentsDisp();
		});
	}
	#endregion
}
