/*
 * Shows one event as a panel. SetEvent swaps in a prefab instance picked by event id, titles it,
 * places it behind the panel's other children and caches its particle system. Update keeps the
 * particle system scaled to this object. SetUsed keeps the dark mask in step with the used flag.
 * The Play methods switch the Animator off for neutral, or on with a trigger.
 */
using UnityEngine;

public class EventPanel : MonoBehaviour
{
    public int eventId;
    public bool used;
    public float animSpeed = 1.0f;
    public Animator animator;
    public GameObject eventPanelBaseObj;
    public GameObject darkmask;

    EventPanelBase eventPanelBaseScr;
    ParticleSystem particle;

	// Use this for initialization
	void Awake ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
        if (particle)
            particle.transform.localScale = this.gameObject.transform.localScale;
	}

    public int GetEventId()
    {
        return eventId;
    }
    
    public void SetEvent(int eventId_, GameDataEvent eventData)
    {
        eventId = eventId_;

        if (null != eventPanelBaseObj)
        {
            // Any earlier content is destroyed before the new prefab is created, so only one
            // instance exists under this panel.
            GameObject.Destroy(eventPanelBaseObj);
        }

        eventPanelBaseObj = (GameObject)GameObject.Instantiate(AbUtil.CreateResourceDefault<GameObject>(eventData.GetEventPanelPrefabPath(eventId_)));
        // Returns before the title, parent and particle are set when nothing could be
        // instantiated.
        if (null == eventPanelBaseObj)
        {
            return;
        }

        eventPanelBaseScr = eventPanelBaseObj.GetComponent<EventPanelBase>();
        eventPanelBaseScr.SetTitle(eventData.GetName(eventId));
        RectTransform rectTransform = eventPanelBaseObj.GetComponent<RectTransform>();
        // Passing false keeps the prefab's local layout instead of its world position.
        rectTransform.SetParent(this.gameObject.transform, false);
        // Moved to first sibling so it draws beneath this panel's own children, such as the dark
        // mask.
        rectTransform.SetAsFirstSibling();

        particle = eventPanelBaseObj.GetComponentInChildren<ParticleSystem>();
    }

    public void SetUsed(bool isUsed)
    {
        used = isUsed;
        darkmask.SetActive(isUsed);
    }

    public bool IsUsed()
    {
        return used;
    }

    public void SetPosition(Vector3 position)
    {
        RectTransform rectTransform = this.gameObject.GetComponent<RectTransform>();
        rectTransform.localPosition = position;
    }

    public void PlayNeutral()
    {
        // No neutral state is triggered; the Animator simply stops updating.
        animator.enabled = false;
    }

    public void PlaySelected()
    {
        animator.enabled = true;
        animator.SetTrigger("Selected");
    }

    public void PlayHighlighted(float animSpeed)
    {
        animator.enabled = true;
        animator.SetTrigger("Highlighted");
    }
}
