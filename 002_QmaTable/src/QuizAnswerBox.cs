/*
 * Shows a quiz answer. Awake freezes its animator and hides the root object, and Play unfreezes
 * and shows them, so the animation runs only once the answer is revealed.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuizAnswerBox : MonoBehaviour
{
    [SerializeField]
    [ObjNullChecker.NotNull]
    private Text m_textAnswer = null;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private Animator m_animator = null;

    [SerializeField]
    [ObjNullChecker.NotNull]
    private GameObject m_objActiveRoot = null;

    public Text TextAnswer { get { return m_textAnswer; } }

    private void Awake()
    {
        m_animator.speed = 0.0f;
        m_objActiveRoot.SetActive(false);
    }

    public void Play()
    {
        m_animator.speed = 1.0f;
        m_objActiveRoot.SetActive(true);
    }

    public void SetAnswerText(string answer)
    {
        m_textAnswer.text = answer;
    }
}
