/*
 * Shows one skill entry. SetSkill looks the skill up in the master table and writes its name and
 * small icon, SetMode fires the animator trigger for default, add or remove display, and SetBg
 * loads a background sprite chosen by rarity. Awake makes the whole entry tappable: it reuses or
 * adds a Button, forwards its clicks to onTap, and turns raycast targeting on for every child
 * image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using static ObjNullChecker;

public class WeaponListSkillInfo : MonoBehaviour
{
	[SerializeField, NotNull] [Header("GameObjects")]
	private Animator m_animator;			// アニメーター
	[SerializeField, NotNull]
	private TextMeshProUGUI m_textSkillName;// スキル名
	[SerializeField, NotNull]
	private Image m_imageSkillIcon;			// スキルアイコン
	[SerializeField, NotNull]
	private Image m_bg;						// 背景

	// リスト再編集用のモード
	public enum Mode
	{
		Default,	// 通常
		Add,		// 追加
		Sub,		// 削除
	}

	private Button m_button;

	private UnityEvent m_onTap = new UnityEvent();

	public UnityEvent	onTap{ get{ return m_onTap; } }

	// ボタンつけとく
	public void Awake()
	{
		// When a Button is already stored, Awake skips the whole setup, so calling it again adds
		// no second listener.
		if ( m_button == null )
		{
			m_button = gameObject.GetComponent<Button>() ?? gameObject.AddComponent<Button>();
			// With transition set to None, the button leaves the image colors unchanged when
			// pressed.
			m_button.transition = Selectable.Transition.None;
			m_button.onClick.AddListener( () => {
				m_onTap.Invoke();
			});

			Image[]	images = gameObject.GetComponentsInChildren<Image>();
			
			for( int i = 0; i < images.Length; i++ )
			{
				images[i].raycastTarget = true;
			}
		}
	}

	public void SetSkill( uint skillId )
	{
		QmaTableTypes.SkillDetail skillDetail = Master.SkillAccessor.Find( skillId );
		m_textSkillName.text	= skillDetail.name;
		m_imageSkillIcon.sprite = IconUtility.skill.GetSpriteFromId( IconUtility.IconSize.Small, skillDetail.skill_id );
	}

	public void SetMode( Mode mode )
	{
		switch( mode )
		{
		case Mode.Default:
			m_animator.SetTrigger( "default" );
			break;
		
		case Mode.Add:
			m_animator.SetTrigger( "add" );
			break;
		
		case Mode.Sub:
			m_animator.SetTrigger( "sub" );
			break;
		}
	}

	// 背景設定
	public void SetBg( global::QmaEnums.Rarity _rarity )
	{
		// A rarity not listed below keeps "n" and gets the normal background. Example: SuperRare
		// builds the path ending in EventPanel_sr.png.
		string rarity = "n";
		switch ( _rarity )
		{
			case QmaEnums.Rarity.Normal:
				rarity = "n";
				break;
			case QmaEnums.Rarity.Rare:
				rarity = "r";
				break;
			case QmaEnums.Rarity.SuperRare:
				rarity = "sr";
				break;
			case QmaEnums.Rarity.SuperSuperRare:
				rarity = "ssr";
				break;
			case QmaEnums.Rarity.UltimateRare:
				rarity = "ur";
				break;
		}

		m_bg.sprite = AbUtil.CreateResourceDefault<Sprite>( string.Format( "SceneData/Common/texture/EventPanel_{0}.png", rarity ) );
	}
}
