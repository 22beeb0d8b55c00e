/*
 * Holds the serialized UI parts of one gacha selection entry and exposes them as properties.
 * Through these properties a caller can fill in the name, stone count, time limit, end date and
 * banner, and can show or hide the time-limit group and the decide button. It can also reach the
 * info button, discount widget, button parent and recommend-card root. Setters write straight into
 * the referenced components, and no other state is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// ガチャ選択ボタンクラス
public class GachaSelectButton : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI m_textName; // ガチャ名テキスト
    [SerializeField]
    private TextMeshProUGUI m_textHavePoint; // ガチャ石テキスト
    [SerializeField]
    private TextMeshProUGUI m_textTimeLimit; // 期限切れ時刻テキスト
    [SerializeField]
    private TextMeshProUGUI m_textEndDate; // ガチャ終了時刻テキスト(備考欄)
    [SerializeField]
    private Button m_buttonInfo; // i ボタン

    [SerializeField]
    private Transform m_timeLimit; // 時間切れ(テキスト、i ボタン)
    [SerializeField]
    private GachaDiscount m_discount; // ガチャ割引(N％引、残○回)
    [SerializeField]
    private Image m_imageBanner; // ガチャバナー
    [SerializeField]
    private Transform m_transformButtonParent; // ボタン親
    [SerializeField]
    private GachaDecideButton m_decideButton; // ガチャ決定ボタン
    [SerializeField]
    private Transform m_transformRecommendCardRoot; // ぜったいオススメカード取得枠

    // ガチャ名
    public string gachaName {
        // Each setter skips the write when its reference is unassigned, so a prefab lacking that
        // part ignores the value instead of throwing.
        set {
            if (m_textName != null) {
                m_textName.text = value;
            }
        }
    }

    // ガチャ石
    public string gachaHavePoint {
        set {
            if (m_textHavePoint != null) {
                m_textHavePoint.text = value;
            }
        }
    }

    // 残り時間
    public string gachaTimeLimit {
        set {
            if (m_textTimeLimit != null) {
                m_textTimeLimit.text = value;
            }
        }
    }

    // ガチャ終了時刻
    public string gachaEndDate {
        set {
            if (m_textEndDate != null) {
                m_textEndDate.text = value;
            }
        }
    }

    // i ボタン
    public Button buttonInfo {
        get {
            return m_buttonInfo;
        }
    }

    // 時間制限
    public bool visibleTimeLimit {
        set {
            if (m_timeLimit != null) {
                // Shows or hides the whole time-limit group, which holds both the text and the i
                // button.
                m_timeLimit.transform.gameObject.SetActive(value);
            }
        }
    }

    // ガチャ割引
    public GachaDiscount gachaDiscount {
        get {
            // Unity's overloaded null check means an unassigned or destroyed widget is handed back
            // as a plain C# null.
            if (m_discount != null) {
                return m_discount;
            } else {
                return null;
            }
        }
    }

    // ガチャバナー
    public Sprite gachaBanner {
        set {
            if (m_imageBanner != null) {
                m_imageBanner.sprite = value;
            }
        }
    }

    // ボタン親
    public Transform gachaButtonParent {
        get {
            return m_transformButtonParent;
        }
    }

    // ガチャ決定ボタン
    public bool visibleDecideButton {
        // Toggles the decide button's whole GameObject, not just whether it can be pressed.
        set {
            if (m_decideButton != null) {
                m_decideButton.gameObject.SetActive(value);
            }
        }
    }

    // ぜったいオススメカード取得枠
    public Transform transformRecommendCardRoot {
        get {
            return m_transformRecommendCardRoot;
        }
    }
}
