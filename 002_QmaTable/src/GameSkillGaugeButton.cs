/*
 * Shows one party member's skill gauge button with portrait, weapon, name, magic name, emblem
 * bonus and a fill gauge. The real value m_GaugeCur changes at once through SetGaugeValue,
 * AddGaugeValue, ClearGauge or SetGaugeMax, while Update moves the displayed value m_GaugeCurView
 * toward it a few points per frame. While the object is active, Update reports changes to and from
 * full once the display reaches them; while it is inactive, the setters report them at once. The
 * button reacts only when the gauge is full and SetButtonEnable has allowed it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class GameSkillGaugeButton : MonoBehaviour
{
	[SerializeField]
	Button m_BtnSkill = null;

	[SerializeField]
	Image m_ImgAvatar = null;
	[SerializeField]
	Image m_ImgWeapon = null;
	[SerializeField]
	Image m_ImgMainGauge = null;
	[SerializeField]
	Image m_ImgFillGauge = null;
	[SerializeField]
	GameObject m_ObjReady = null;

	[SerializeField]
	Text m_CharaName = null;

	[SerializeField]
	TextMeshProUGUI m_TextMagicName = null;
	[SerializeField]
	GameObject m_GaugeFullEffect = null;
	[SerializeField]
	Image m_Emblem = null;
	[SerializeField]
	TextMeshProUGUI m_EmblemPercent = null;
	[SerializeField]
	Image m_ImgWeaponBg = null;

	[SerializeField]
	Animator m_effectAnim = null;

	[SerializeField]
	int m_GaugeCur = 0;

	int m_GaugeMax;

	int m_GaugeCurView = 0;	// m_GaugeCurと同じになったらボタンを有効にする

	/// <summary>
	/// Set only through SetButtonEnable and combined with fullness to decide whether the button
	/// reacts.
	/// </summary>
	bool m_bEnable = false;

	//マジック欄のマージンを考える
	readonly float GaugeMarginValue = 0.15f;

	public delegate void SkillGaugeButtonCallback(bool isFull);
	SkillGaugeButtonCallback m_Callback;

	BattleMemberStatus m_Status;
	Animator m_anim;

	private void Awake()
	{
		m_anim = m_GaugeFullEffect.GetComponent<Animator>();
	}

	/// <summary>
	/// ゲージのアニメーションが終了しているか
	/// </summary>
	public bool isSyncGaugeAnim
	{
		get
		{
			if (!gameObject.activeSelf)
			{
				return true;
			}
			// An inactive object never runs Update, so it counts as synced; otherwise synced means
			// the display has reached the margin-corrected target.
			return gaugeCur2ViewValue == m_GaugeCurView;
		}
	}

	/// <summary>
	/// 現在ゲージ値
	/// </summary>
	public int gaugeCur
	{
		get
		{
			return m_GaugeCur;
		}
	}

	/// <summary>
	/// ゲージ最大値
	/// </summary>
	public int gaugeMax
	{
		get
		{
			return m_GaugeMax;
		}
	}

	/// <summary>
	/// 加工前のゲージ値を補正したゲージ値を返す
	/// </summary>
	int gaugeCur2ViewValue
	{
		get
		{
			// Keeps a gap below full. With max 100 the margin is 15, so any value from 85 to 99
			// displays as 85, and only exactly 100 displays as full.
			int iMargin = (int)(m_GaugeMax * GaugeMarginValue);
			if (m_GaugeCur >= m_GaugeMax - iMargin && m_GaugeCur != m_GaugeMax)
			{
				return m_GaugeMax - iMargin;
			}
			return m_GaugeCur;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="status">パラメータ</param>
	/// <param name="gaugeCur">現在ゲージ値</param>
	/// <param name="gaugeMax">最大ゲージ値</param>
	/// <param name="callback">ゲージ満タン・完生</param>
	public IEnumerator CoInitialize(SnapshotController snapshot, GamePlayResource resource, BattleMemberStatus status, int gaugeCur, int gaugeMax, SkillGaugeButtonCallback callback)
	{
		m_Status = status;
		m_Callback = callback;

		/* 顔アイコン */
		EquipSet equip = m_Status.ConvertEquipSet();
		bool bSnapEnd = false;
		snapshot.Request(m_Status.idChara, equip, SnapshotController.ShotType.BustAngle, (_snapShot, _userData) =>
		{
			m_ImgAvatar.sprite = _snapShot;
			bSnapEnd = true;
		}, null);
		// Waits until the snapshot callback has stored the portrait before the rest of the setup
		// continues.
		yield return new WaitWhile(() => { return !bSnapEnd; });

		/* 武器アイコン */
		m_ImgWeapon.sprite = IconUtility.weapon.GetSpriteFromId(IconUtility.IconSize.Small, m_Status.idWeapon);
		//武器背景
		m_ImgWeaponBg.sprite = AbUtil.CreateResourceDefault<Sprite>(string.Format("SceneData/Icon/medium/weaponBG_{0}.png", m_Status.weaponMaxSkill));

		//名前
		m_CharaName.text = m_Status.name;

		SetFeature(QmaTable.CharacterAccessor.GetInstance().Find(m_Status.idChara).feature_id);	//魔法は得意属性から

		m_GaugeCur = gaugeCur;
		// Starting the display equal to the value means Update does not animate the initial fill.
		m_GaugeCurView = m_GaugeCur;//初期処理としてGaugeCur=GaugeCurViewにしておく
		m_GaugeMax = gaugeMax;

		//ゲージの補正
		int iMargin = (int)(m_GaugeMax * GaugeMarginValue);
		if( m_GaugeCur >= m_GaugeMax - iMargin && m_GaugeCur != m_GaugeMax )
		{
			m_GaugeCurView = m_GaugeMax - iMargin;
		}

		//ゲージの設定
		if (m_GaugeMax != 0)
		{
			// fillAmount holds the empty part: with max 100 and a display of 40 it becomes 0.6. A
			// max of zero leaves the image unchanged.
			float value = (float)m_GaugeCurView / (float)m_GaugeMax;
			m_ImgFillGauge.fillAmount = 1.0f - value;
		}

		// Every button starts disabled, so SetButtonEnable must be called before a full gauge can
		// be pressed.
		m_bEnable = false;
		m_BtnSkill.enabled = (m_GaugeCur == m_GaugeMax && m_bEnable);//ボタンは満タンだったら、かつ、有効になっていたら反応する
		m_ObjReady.SetActive(m_GaugeCur == m_GaugeMax);//満タンだったら準備完了表示

		m_TextMagicName.gameObject.SetActive(m_GaugeCur == m_GaugeMax);

		// A gauge already full at setup is reported here, because the display already equals the
		// value and Update has no change to animate.
		if (m_Callback != null
		&& m_GaugeCur == m_GaugeMax)
		{
			m_Callback(true);
		}

		string magicName = "";
		QmaTableTypes.SpSkillEffectDetail[] effectList;
		m_Status.GetSpSkillInfo(out magicName, out effectList);
		m_TextMagicName.text = magicName;

		// 属性相性エンブレムの描画
		SetVisibleEmblem(false);

		yield return null;
	}

	/// <summary>
	/// ボタンの有効/無効を切り替える
	/// </summary>
	/// <param name="isEnable"></param>
	public void SetButtonEnable(bool isEnable)
	{
		m_bEnable = isEnable;
		m_BtnSkill.enabled = (m_GaugeCur == m_GaugeMax && m_bEnable);//ボタンは満タンだったら、かつ、有効になっていたら反応する
	}

	/// <summary>
	/// ゲージを値で指定する
	/// </summary>
	/// <param name="val">ゲージの値</param>
	public void SetGaugeValue(int val)
	{
		if (gameObject.activeSelf)
		{
			m_GaugeCur = val;//SyncSkillGaugeAnime()のほうでゲージのアニメーションが終わった後にUp/Downチェックを行う
		}
		else
		{
			// An inactive object gets no Update, so the full and not-full changes are found here
			// by comparing before and after. Unlike AddGaugeValue, val is not clamped.
			bool bBeforeFull = (m_GaugeCur == m_GaugeMax);
			m_GaugeCur = val;
			bool bCurFull = (m_GaugeCur == m_GaugeMax);

			if (bBeforeFull && !bCurFull)
			{
				m_Callback(false);
			}
			else if (!bBeforeFull && bCurFull)
			{
				// マナチャージ音
				SoundPlayer.PlaySe("SD_MC_SKILL_F1");
				m_Callback(true);
			}
		}
	}

	/// <summary>
	/// 現在のゲージに加算する
	/// </summary>
	/// <param name="val">値</param>
	public void AddGaugeValue(int val)
	{
		if (gameObject.activeSelf)
		{
			// The result is clamped to 0..max; for example 90 plus 30 with max 100 stores 100.
			m_GaugeCur += val;
			if (m_GaugeCur > m_GaugeMax)
			{
				m_GaugeCur = m_GaugeMax;
			}
			if (m_GaugeCur < 0)
			{
				m_GaugeCur = 0;
			}
			//SyncSkillGaugeAnime()のほうでゲージのアニメーションが終わった後にUp/Downチェックを行う
		}
		else
		{
			bool bBeforeFull = (m_GaugeCur == m_GaugeMax);
			m_GaugeCur += val;
			if (m_GaugeCur > m_GaugeMax)
			{
				m_GaugeCur = m_GaugeMax;
			}
			if (m_GaugeCur < 0)
			{
				m_GaugeCur = 0;
			}
			bool bCurFull = (m_GaugeCur == m_GaugeMax);

			if (bBeforeFull && !bCurFull)
			{
				m_Callback(false);
			}
			else if (!bBeforeFull && bCurFull)
			{
				// マナチャージ音
				SoundPlayer.PlaySe("SD_MC_SKILL_F1");
				m_Callback(true);
			}
		}
	}

	/// <summary>
	/// クリア
	/// </summary>
	public void ClearGauge()
	{
		bool bBeforeFull = (m_GaugeCur == m_GaugeMax);

		m_GaugeCur = 0;
		m_BtnSkill.enabled = false;
		m_ObjReady.SetActive(false);

		// When the object is active, Update fires the not-full callback as the display drops from
		// full, so only the inactive case reports it here.
		if (!gameObject.activeSelf)
		{
			if (bBeforeFull)
			{
				m_Callback(false);
			}
		}
	}

	/// <summary>
	/// ゲージを満タンにする
	/// </summary>
	public void SetGaugeMax()
	{
		// The callback fires at once, whether or not the object is active.
		m_GaugeCur = m_GaugeMax;
		m_Callback(true);
	}

	/// <summary>
	/// 外部からボタンイベントを設定する
	/// </summary>
	/// <param name="call"></param>
	public void SetEvent(UnityAction call)
	{
		m_BtnSkill.onClick.AddListener(call);
	}

	private void OnValidate()
	{
		// Runs in the editor when inspector values change and keeps the serialized value within
		// 0..m_GaugeMax.
		if (m_GaugeCur < 0)
		{
			m_GaugeCur = 0;
		}
		else if (m_GaugeCur > m_GaugeMax)
		{
			m_GaugeCur = m_GaugeMax;
		}
	}

	IEnumerator CoPlayGaugeFullEffect()
	{
		// The effect is shown only for the length of its animation, then hidden again.
		m_GaugeFullEffect.SetActive(true);
		yield return Utils.WaitAnimEnd(m_anim);
		m_GaugeFullEffect.SetActive(false);
	}


	public void PlayGaugeAddEffect()
	{
		m_effectAnim.SetTrigger("manachage");
	}

	public void SetEmblem(QmaEnums.Emblem emblem, int percent)
	{
		m_Emblem.sprite = IconUtility.attackType.GetSpriteSmall(emblem);
		m_EmblemPercent.text = string.Format("+{0}%", percent);
	}

	/// <summary>
	/// エンブレムアイコンをセットする
	/// </summary>
	/// <param name="emblem">属性エンブレム</param>
	public void SetEmblem(QmaEnums.Emblem emblem)
	{
		if (emblem == QmaEnums.Emblem.None)
		{
			SetVisibleEmblem(false);
		}
		else
		{
			// Takes the bonus above the base and divides it by ten with integer division: a bonus
			// 25 above the base gives 2, shown as "+2%". A result of 0 hides the emblem.
			int _bonus = m_Status.CalcEmblemBonus().GetBonus(emblem);
			_bonus = (_bonus - BattleEmblemBonus.EmblemBonusBase) / 10;
			if (_bonus != 0)
			{
				SetVisibleEmblem(true);
				SetEmblem(emblem, _bonus);
			}
			else
			{
				SetVisibleEmblem(false);
			}
		}
	}

	/// <summary>
	/// エンブレム表示制御
	/// </summary>
	/// <param name="visible">表示／非表示</param>
	public void SetVisibleEmblem(bool visible)
	{
		m_Emblem.gameObject.SetActive(visible);
		m_EmblemPercent.gameObject.SetActive(visible);
	}

	public void SetFeature(QmaEnums.CharaFeature feature)
	{
		m_ImgMainGauge.sprite = AbUtil.CreateResourceDefault<Sprite>(string.Format("SceneData/Icon/large/magic_{0}.png",(int)feature));
	}

	private void Update()
	{
		if (m_GaugeCurView != m_GaugeCur)
		{
			const int UpdateSpeedFrame = 300;
			// The step is 300 points per second but at least 5: at 60 fps a deltaTime of about
			// 0.0167 gives 5, and at 20 fps 0.05 gives 15.
			int updateSpeed = (int)(UpdateSpeedFrame * Time.deltaTime);
			if (updateSpeed < 5) { updateSpeed = 5; }

			//ゲージの補正
			int iMargin = (int)(m_GaugeMax * GaugeMarginValue);
			// The target is the margin-corrected value, so the display stops at max minus margin
			// until the real value is exactly full.
			int iGaugeCurTemp = m_GaugeCur;
			if (m_GaugeCur >= m_GaugeMax - iMargin && m_GaugeCur != m_GaugeMax)
			{
				iGaugeCurTemp = m_GaugeMax - iMargin;
			}

			int def = iGaugeCurTemp - m_GaugeCurView;

			if (def > updateSpeed)
			{
				def = updateSpeed;
			}
			else if (def < -updateSpeed)
			{
				def = -updateSpeed;
			}

			int before = m_GaugeCurView;
			m_GaugeCurView += def;

			// Leaving full disables the button and hides the magic name before the drop is
			// reported through the callback.
			if (def < 0 && before == m_GaugeMax)	//ゲージ減った＆MAXだった
			{
				m_BtnSkill.enabled = (m_GaugeCurView == m_GaugeMax && m_bEnable);//ボタンは満タンだったら、かつ、有効になっていたら反応する
				m_TextMagicName.gameObject.SetActive(false);
				if (m_Callback != null)
				{
					m_Callback(false);
				}
			}

			// Update does nothing once the display equals the value, so this runs only in the
			// frame the display lands on a full real value.
			if (m_GaugeCurView == m_GaugeCur && m_GaugeCurView == m_GaugeMax)	//Up終わって＆満タン
			{
				//SkillCharge SE
				SoundPlayer.PlaySe("SD_MC_SKILL_F1");
				m_ObjReady.SetActive(true);//満タンだったら準備完了表示
				m_TextMagicName.gameObject.SetActive(true);
				StartCoroutine(CoPlayGaugeFullEffect());
				m_BtnSkill.enabled = (m_GaugeCurView == m_GaugeMax && m_bEnable);//ボタンは満タンだったら、かつ、有効になっていたら反応する
				if (m_Callback != null)
				{
					m_Callback(true);
				}
			}

			//ゲージの設定
			if (m_GaugeMax != 0)
			{
				float value = (float)m_GaugeCurView / (float)m_GaugeMax;
				m_ImgFillGauge.fillAmount = 1.0f - value;
			}
		}
	}
}
