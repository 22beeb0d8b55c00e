/*
 * A story unlock marker on the event gauge. Init shifts it along the gauge by the share
 * needCost/goalCost of the gauge width, adds a QmaBadge to the badge object and leaves the button
 * disabled. SetCostTotal, called from ShopChangeEvent.updateDisp, enables the button once the
 * total reaches needCost and wires it to play the scenario through the owner's CoStoryPlay.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using QmaTableTypes;

using static ObjNullChecker;

public class ShopChangeEventStory : MonoBehaviour
{
	public class StoryInfo {
		public uint scenarioId;
		public uint needCost;
		public uint goalCost;
		public bool isRead;
	}

	// Inspectorの表示名に「 」をいれないこと！（外部ファイルから編集するため）
	[Header("GameObject")]
	[SerializeField]
	[NotNull]
	private Button m_button;

	[SerializeField]
	[NotNull]
	private RectTransform m_transbadge;

	private ShopChangeEvent m_shopChange;
	private StoryInfo m_storyInfo;

	QmaBadge m_badgeButtonTab;   //バッジ

	uint m_costTotal;

	bool m_flag;

	public void Init( RectTransform rectTransform, ShopChangeEvent shopChange, StoryInfo storyInfo )
	{
		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners( corners );

		// Example: needCost 250 and goalCost 500 give dp 0.5. With the gauge's world corners at x
		// 100 and 500, x becomes 300.
		float dp = (float)storyInfo.needCost / (float)storyInfo.goalCost;
		float x = corners[0].x + (corners[2].x - corners[0].x) * dp;
		m_shopChange = shopChange;
		m_storyInfo = storyInfo;

		m_badgeButtonTab = m_transbadge.gameObject.AddComponent<QmaBadge>();

		// Translate adds x to the current position along the object's own axes rather than setting
		// the position.
		this.transform.Translate( x, 0, 0 );

		m_button.interactable = false;
	}

	public void SetCostTotal( uint costTotal )
	{
		m_costTotal = costTotal;

		// Listeners are cleared on every call so repeated display updates don't stack click
		// handlers. Below the threshold the button is left disabled with no handler.
		m_button.onClick.RemoveAllListeners();

		if (m_costTotal >= m_storyInfo.needCost) {
			m_button.interactable = true;
			m_button.onClick.AddListener( () => 
			{
				SoundPlayer.PlaySe( "SD_TOUCH" );
				var scenarioDetail = Master.EvEventScenarioAccessor.Find( m_storyInfo.scenarioId );
				bool bFirst = false;
				if (m_storyInfo.isRead == false) {
					bFirst = true;
				}
				StartCoroutine( m_shopChange.CoStoryPlay( scenarioDetail, bFirst ) );
				m_badgeButtonTab.Clear();
			} );

			if (m_storyInfo.isRead == false) {
				m_badgeButtonTab.ShowRequest( QmaBadge.Type.Number );
			}else{
				m_badgeButtonTab.Clear();
			}
		}else{
			m_button.interactable = false;
		}
	}

	/// <summary>
	/// The flag is inverted: true hides the object and false shows it.
	/// </summary>
	public void SetActive( bool flag )
	{
		m_flag = flag;
		if (flag) {
			this.gameObject.SetActive( false );
		}else{
			this.gameObject.SetActive( true );
		}
	}
}
