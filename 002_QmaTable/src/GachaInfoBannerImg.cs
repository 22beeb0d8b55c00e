/*
 * Shows a banner sprite passed in directly by the caller, and a detail button that opens a web
 * view through m_gachaSelect2; Start hides both.
 */
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

public class GachaInfoBannerImg : MonoBehaviour
{
	[SerializeField, NotNull]
	private RectTransform m_transformBannerImgParent;
	[SerializeField, NotNull]
	private Image m_imageBanner;
	[SerializeField, NotNull]
	private Button m_buttonDetail;
	[SerializeField, NotNull]
	public GachaSelect2 m_gachaSelect2;


	private bool m_isSetBannerImg;
	/// <summary>
	/// A null url changes nothing, so the button keeps whatever state it had, which is hidden after
	/// Start.
	/// </summary>
	public void SetDetailUrl(string urlDetail)
	{
		if (urlDetail == null)
		{
		}
		else
		{
			m_buttonDetail.gameObject.SetActive(true);
			// Only the latest url is kept as a listener.
			m_buttonDetail.onClick.RemoveAllListeners();
			m_buttonDetail.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogDetailWebView(urlDetail);
			});
		}
	}
	public void SetBannerImg(Sprite img)
	{
		m_transformBannerImgParent.gameObject.SetActive(true);
		// The sprite is assigned at once, with no download wait.
		m_imageBanner.sprite = img;
		m_isSetBannerImg = true;
	}

	public void SetBannerImgDispOff()
	{
		m_transformBannerImgParent.gameObject.SetActive(false);
		m_isSetBannerImg = false;
	}

	// Use this for initialization
	void Start()
	{
		m_isSetBannerImg = false;
		m_buttonDetail.gameObject.SetActive(false);
		m_transformBannerImgParent.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update()
	{
	}

	void Exit()
	{
	}
}
