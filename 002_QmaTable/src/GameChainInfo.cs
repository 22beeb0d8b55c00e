/*
 * Shows the current answer chain count. SetChain only stores the number; LateUpdate redraws the
 * text, and shows or hides the panel, only when the value differs from the last one drawn.
 */
using UnityEngine;
using TMPro;

public class GameChainInfo : MonoBehaviour
{
    [SerializeField]
    private GameObject  obj;
    [SerializeField]
    private TextMeshProUGUI textChain;
    [SerializeField]
    private Animator    anim;

    private int         m_Chain;
    private int         m_ChainPrev;

    public  int         chain           { get {return m_Chain;} }

    private void Start() {
        Init();
    }

    private void Init(){
        // Both the current and the previous count become 0, so the panel starts hidden and
        // LateUpdate sees no change until SetChain stores a different value.
        m_ChainPrev = m_Chain = 0;

        textChain.text = m_Chain.ToString();
        if (m_Chain >= 3) {
            obj.SetActive(true);
            anim.enabled = true;
        }
        else {
            obj.SetActive(false);
            anim.enabled = false;
        }
    }

    public void SetChain(int _chain) {
        m_Chain = _chain;
    }

    public void Clear(){
        Init();
    }

    // 当たり判定発生後でHPバーにダメージが反映される前に描画してしまうので
    // LateUpdate内で表示する
    private void LateUpdate() {
        // For example, SetChain(2) makes the next LateUpdate show "2" and fire the "normal"
        // trigger; setting 2 again changes nothing, so the trigger does not fire again.
        if (m_ChainPrev != m_Chain) {
            m_ChainPrev = m_Chain;
            textChain.text = m_Chain.ToString();
            // A chain of 2 or more shows the panel and restarts its animation; 0 or 1 hides it and
            // disables the animator.
            if (m_Chain >= 2) {
                obj.SetActive(true);
                anim.enabled = true;
                anim.SetTrigger("normal");
            }
            else {
                obj.SetActive(false);
                anim.enabled = false;
            }
        }
    }
}
