/*
 * Drives an HP gauge with a green bar for current HP, a red bar that trails behind after damage,
 * and a short glow over the part just lost. Damage is applied in three steps: BeginDamage freezes
 * the red bar at the current HP, each AddDamage lowers HP and moves the green bar, and EndDamage
 * lets Update drain the red bar toward the green one. Recovery and forced values jump straight to
 * the new HP without the trailing animation. The glow fades on its own every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameStatus : MonoBehaviour {

  enum Step {
    Idle,     //待機
    PreAdd,   //もらったダメージ値を計算だけして保存（むこうのシーケンス設計によっては、みーんなダメージ計算してから一斉に表示）
    Commit,   //データ更新
  }

	[SerializeField]
	private TMP_Text textHp = null;

	[SerializeField]
	private Image imgHpGreen = null;

  [SerializeField]
  private Image imgHpRed = null;

  [SerializeField]
  private Image imgHpEmission = null;

	[SerializeField]
	private bool enemyMode = false;

	Step m_Step;
  int m_HpMax;
  int m_HpCur;
  /// <summary>
  /// HP that the red bar currently shows, which moves toward m_HpCur only during Commit.
  /// </summary>
  int m_HpView;
	
  float m_EmissiveAlpha;

	private void Start ()
  {
		imgHpEmission.gameObject.SetActive(false);
		imgHpRed.gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
  {
		UpdateDamage();
	}

  public void InitHp(uint hp_max, uint hp_cur) {
    m_HpMax = (int)hp_max;
    m_HpCur = (int)hp_cur;
    textHp.text = hp_cur.ToString();
    m_HpView = m_HpCur;
    // A maximum of 0 gives an empty bar instead of a division by zero.
    imgHpGreen.fillAmount = (hp_max == 0) ? 0 : (((float)hp_cur) / hp_max);
    m_Step = Step.Idle;
  }

  public uint currentHp {
    get {
      return (uint)m_HpCur;
    }
  }

  public uint maxHp {
    get {
      return (uint)m_HpMax;
    }
  }

  public float percentHp {
    get {
      return ratioHp * 100.0f;
    }
  }

  public float ratioHp {
    get {
      return (float)currentHp / (float)maxHp;
    }
  }

  //回復時に呼ぶ
  public void RecoverHp(uint add) {
    m_HpCur += (int)add;
    if (m_HpCur > m_HpMax) {
      m_HpCur = m_HpMax;
    }
    imgHpGreen.fillAmount = (m_HpMax == 0) ? 0f : (float)m_HpCur / m_HpMax;
    // Matching the view value to the current one leaves the red bar with nothing to animate after
    // recovery.
    m_HpView = m_HpCur;
    textHp.text = m_HpCur.ToString();

    UpdateGreenHp();
  }

	public void SetForce(uint hp)
	{
		m_HpCur = (int)hp;
		imgHpGreen.fillAmount = (m_HpMax == 0) ? 0f : (float)m_HpCur / m_HpMax;

		m_HpView = m_HpCur;
		textHp.text = m_HpCur.ToString();

		UpdateGreenHp();
	}

	//ダメージ時に呼ぶ
  public void BeginDamage() {
    //現在HPを赤ゲージにセットしてから

    imgHpRed.fillAmount = (m_HpMax == 0) ? 0f : (float)m_HpCur / m_HpMax;
    // The red bar starts at the pre-damage HP and stays there through PreAdd, while AddDamage
    // lowers only the green bar.
    imgHpRed.gameObject.SetActive(true);
    m_HpView = m_HpCur;
    m_Step = Step.PreAdd;
  }

  public void AddDamage(int dmg) {
    m_HpCur -= dmg;
    if (m_HpCur < 0) {
      m_HpCur = 0;
    }
    int hp = m_HpCur;
    textHp.text = hp.ToString();

    UpdateGreenHp();

    //発光用表示
    if (imgHpEmission.gameObject.activeSelf == false) {
      imgHpEmission.gameObject.SetActive(true);
    }
    m_EmissiveAlpha = 1;
    float maxWidth = imgHpGreen.rectTransform.rect.width;
    float ratio = (float)dmg / m_HpMax;
    // Glow width is 30 plus the lost share of the bar: with width 300, dmg 100 and max 1000 it
    // becomes 30 + 30 = 60.
    imgHpEmission.rectTransform.sizeDelta = new Vector2(30 + (maxWidth * ratio), imgHpEmission.rectTransform.sizeDelta.y);
    imgHpEmission.color = new Color(imgHpEmission.color.r, imgHpEmission.color.g, imgHpEmission.color.b, m_EmissiveAlpha);
    // Fraction of the bar left, used to put the glow at the end of the green fill.
    float fillRatio = (float)m_HpCur / (float)m_HpMax;
		float placeX = 0f;
		// Enemy gauges put the glow to the right of the bar position by the remaining width, other
		// gauges to the left, with a 15 offset toward the bar in each case.
		if (enemyMode) {
			// 右から減る
			placeX = imgHpGreen.rectTransform.localPosition.x + imgHpGreen.rectTransform.sizeDelta.x * fillRatio - 15.0f;
		}
		else {
			// 左から増える
			placeX = imgHpGreen.rectTransform.localPosition.x - imgHpGreen.rectTransform.sizeDelta.x * fillRatio + 15.0f;
		}
		imgHpEmission.rectTransform.localPosition = new Vector3(placeX, imgHpGreen.rectTransform.localPosition.y, imgHpGreen.rectTransform.localPosition.z);
  }

  public void EndDamage() {
    //本来のHPを緑にセットしてから

    UpdateGreenHp();

    // Commit lets UpdateDamage start draining the red bar.
    m_Step = Step.Commit;
  }

  public void UpdateDamage() {
    switch (m_Step) {
      case Step.Idle:
      break;

      case Step.PreAdd:
      break;

      case Step.Commit:
      float toMax = 2.0f;

      if (m_HpCur != m_HpView) {
        //経過させる
        int add = (int)((m_HpMax / toMax) * Time.deltaTime);
        if (add == 0) {
          add = 1;
        }
        if (m_HpView < m_HpCur) {
          m_HpView += add;
          if (m_HpCur < m_HpView) {
            m_HpView = m_HpCur;
          }
        }
        else {
          m_HpView -= add;
          if (m_HpCur > m_HpView) {
            m_HpView = m_HpCur;
          }
        }
        float fillRatio = (m_HpMax == 0) ? 0f : (float)m_HpView / m_HpMax;
        imgHpRed.fillAmount = fillRatio;
      }

      //止まった（残りダメージを表示するとかする？）
      if (m_HpCur == m_HpView) {
        // Once the red bar reaches current HP it is hidden and the gauge goes back to Idle.
        imgHpRed.gameObject.SetActive(false);
        m_Step = Step.Idle;
      }
      break;
    }

    if (imgHpEmission.gameObject.activeSelf) {
      // Fading at 10/3 per second removes a full glow in 0.3 seconds.
      float speed = 10.0f / 3.0f; //0.3秒で消すペースかな
      m_EmissiveAlpha -= speed * Time.deltaTime;
      if (m_EmissiveAlpha > 0) {
        imgHpEmission.color = new Color(imgHpEmission.color.r, imgHpEmission.color.g, imgHpEmission.color.b, m_EmissiveAlpha);
      }
      else {
        imgHpEmission.gameObject.SetActive(false);
      }
    }
  }

  void UpdateGreenHp() {
    float fillRatio = (m_HpMax == 0) ? 0f : (float)m_HpCur / m_HpMax;
    imgHpGreen.fillAmount = fillRatio;
  }

  //ダメージを経過させるための呼び出し
	public void AddDamageSafe(int dmg) {
    //HPが０にならないようにしてから
    if (dmg >= m_HpCur) {
      dmg = m_HpCur - 1;
    }

    AddDamage(dmg);
  }

  //カウント中のHPの指定％(0-100)
	public int CalcPercentDamageFromMaxHp(float parcent) {
    // Truncates toward zero: max 1234 at 10 percent gives 123.
    return (int)(m_HpMax * (parcent/100.0f));
  }

	public int CalcPercentDamageFromCurHp(float parcent) {
		return (int)(m_HpCur * (parcent / 100.0f));
	}
}
