/*
 * Shows a gacha banner and an optional title image that arrive as network downloads, plus a detail
 * button that opens a web view through the GachaSelect2 set by Init. SetBannerImg and
 * SetBannerImgTitle store the download handle and raise a wait flag. Update polls each flagged
 * handle once per frame; when a download finishes, it shows the sprite, or keeps the Image
 * disabled when no sprite came back. The DispOff methods drop the flag together with the handle,
 * so Update never polls a cleared handle.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using static ObjNullChecker;
using Thumbnail;

public class GachaInfoBanner : MonoBehaviour
{
	[SerializeField, NotNull]
	private RectTransform m_transformBannerImgParent;
	[SerializeField, NotNull]
	private Image m_imageBanner;
	[SerializeField, NotNull]
	private Image m_imageBannerTitle;
	[SerializeField, NotNull]
	private Button m_buttonDetail;

	private GachaSelect2 m_gachaSelect2;

	private bool m_isSetBannerImg;
	private bool m_isSetBannerFragments;
    private QmaNetDownloadRawImage m_rawImageBanner;
    private QmaNetDownloadRawImage m_rawImageBannerTitle;
	private bool m_isWaitBannerImg;
	private bool m_isWaitBannerImgTitle;
    private float m_timeOut = 10.0f;
    private float m_timeElapsed;

    private int m_fragmentsIdx;
    private int m_dispIdx;

    private System.Collections.Generic.List<QmaTableTypes.FragmentsDetail> m_listFragmentsDetail = new System.Collections.Generic.List<QmaTableTypes.FragmentsDetail>();
    private Thumbnail.FragmentsThumbnail m_fragmentsThumb;

    /// <summary>
    /// A null url hides the button; otherwise the button is shown and earlier listeners are
    /// replaced by one for this url.
    /// </summary>
    public void SetDetailUrl(string urlDetail)
	{
		if(urlDetail == null)
		{
			m_buttonDetail.gameObject.SetActive(false);
		}
		else
		{
			m_buttonDetail.gameObject.SetActive(true);
            m_buttonDetail.onClick.RemoveAllListeners();
            m_buttonDetail.onClick.AddListener(() =>
			{
				m_gachaSelect2.CallCoDialogDetailWebView(urlDetail);
			});
		}
	}
    public void SetBannerImg(QmaNetDownloadRawImage rawImage)
    {
        m_transformBannerImgParent.gameObject.SetActive(true);
        // The Image stays disabled until Update sees the download finish, so no old sprite shows
        // in the meantime.
        m_imageBanner.enabled = false;
        m_rawImageBanner = rawImage;
		m_isWaitBannerImg = true;
        m_isSetBannerImg = true;
    }
    public void SetBannerImgTitle(QmaNetDownloadRawImage rawImage)
    {
        // Unlike the banner, the title's GameObject is not activated here; Update activates it
        // only when a sprite arrives.
        m_imageBannerTitle.enabled = false;
        m_rawImageBannerTitle = rawImage;
		m_isWaitBannerImgTitle = true;
    }
	public void SetBannerImgDispOff()
	{
		m_transformBannerImgParent.gameObject.SetActive(false);
		m_isSetBannerImg = false;
		m_isWaitBannerImg = false;
        m_rawImageBanner = null;
    }
    public void SetBannerImgTitleDispOff()
    {
        m_imageBannerTitle.gameObject.SetActive(false);
        m_isWaitBannerImgTitle = false;
        m_rawImageBannerTitle = null;
    }

    private void SetFragmentsInfo(QmaTableTypes.FragmentsDetail fragmentsDetail)
	{
	}

	public void AddBannerFragments(uint id)
	{
	}

	public void SetBannerFragmentsPage(int diff)
	{
	}

	public void SetBannerFragmentsDispOff()
	{
	}

	public void SetDisp(bool flag)
	{
		this.gameObject.SetActive(flag);
	}

	public void Init(GachaSelect2 gachaSelect2)
	{
		m_gachaSelect2 = gachaSelect2;
	}

	// Use this for initialization
	void Start()
	{
		m_isSetBannerImg = false;
		m_buttonDetail.gameObject.SetActive(false);
		m_transformBannerImgParent.gameObject.SetActive(false);
        // Both Images start disabled until a download completes.
        m_imageBanner.enabled = false;
        m_imageBannerTitle.enabled = false;
    }

	// Update is called once per frame
	void Update()
	{
        // The flag is checked first, so m_rawImageBanner is read only while a download is pending.
        if (m_isWaitBannerImg && m_rawImageBanner.IsFinish())
        {
            Sprite spr = m_rawImageBanner.GetSprite() as Sprite;
            if (spr == null)
            {
                m_imageBanner.enabled = false;
                m_imageBanner.sprite = null;
            }
            else
            {
                m_imageBanner.sprite = spr;
                m_imageBanner.enabled = true;
            }
            // Clearing the flag ends polling, so each download is applied once.
            m_isWaitBannerImg = false;
        }
        if (m_isWaitBannerImgTitle && m_rawImageBannerTitle.IsFinish())
        {
            Sprite spr = m_rawImageBannerTitle.GetSprite() as Sprite;
            if (spr == null)
            {
                m_imageBannerTitle.enabled = false;
                m_imageBannerTitle.sprite = null;
            }
            else
            {
                m_imageBannerTitle.sprite = m_rawImageBannerTitle.GetSprite();
                m_imageBannerTitle.enabled = true;
                // Needed because SetBannerImgTitleDispOff deactivates the whole GameObject, not
                // just the Image.
                m_imageBannerTitle.gameObject.SetActive(true);
            }
            m_isWaitBannerImgTitle = false;
        }
    }

	void Exit()
	{
	}
}
