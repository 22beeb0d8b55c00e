/*
 * Shows an Applilink recommendation banner and opens it on tap. The OnCurrentAd handlers record
 * the ad name, show or hide the image with its children, and pick the bannerBatch sprite when
 * there are unread items. OnMouseUp opens the ad by the stored name, and a sound plays once it has
 * opened.
 */
using UnityEngine;
using UnityEngine.UI;

public class ApplilinkIchioshButton : MonoBehaviour
{
    private string adName;
    [SerializeField] private Sprite banner;
    [SerializeField] private Sprite bannerBatch;

    private void OnCurrentAdStart(string name)
    {
        this.adName = name;
    }

    private void OnCurrentAdVisible(bool isVisible)
    {
        var image = GetComponent<Image>();
        image.enabled = isVisible;
        foreach (Transform t in image.gameObject.transform)
        {
            t.gameObject.SetActive(isVisible);
        }
    }

    private void OnCurrentAdUnreadCount(int unreadCount)
    {
        var image = GetComponent<Image>();
        // Any positive unread count selects bannerBatch; zero or below restores banner.
        if (0 < unreadCount)
        {
            image.sprite = this.bannerBatch;
        }
        else {
            image.sprite = this.banner;
        }
    }

    public void OnMouseUp()
    {
        UnityApplilink.Recommend ad = UnityApplilink.GetAd<UnityApplilink.Recommend>(this.adName);
        UnityApplilink.Open(ad);
    }

    private void OnCurrentAdOpen()
    {
        UnityApplilinkPlugin.UnusedInStore();
    }

    private void OnCurrentAdOpened()
    {
        SoundPlayer.PlaySe("SD_MODE_SELECT");
    }

    private void OnCurrentAdClosed()
    {
    }

    private void OnCurrentAdClosedWithError(string error)
    {
    }
}
