/*
 * Shows a name; after Play it follows the target's world position every frame. Awake moves it
 * under m_parent, keeping its local values.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static ObjNullChecker;

public class QuizChoutatou2Correct : MonoBehaviour
{
  [SerializeField, NotNull]
  private Transform m_parent = null;
  [SerializeField, NotNull]
  private Text m_textName = null;
  private Transform m_target = null;

  private void Awake()
  {
    transform.SetParent(m_parent, false);
    m_textName.text = string.Empty;
  }

  private void Update()
  {
    if (m_target != null)
    {
      transform.position = m_target.position;
    }
  }

  public void Play(string name, Transform target)
  {
    m_textName.text = name;
    m_target = target;
    gameObject.SetActive(true);
  }
}
