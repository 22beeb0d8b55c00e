/*
 * Shows the genre on the blackboard. SetGenre colours the ribbon from ColorDefine key "Genre_"
 * plus the genre's numeric value, hides the spell-book image and writes the Japanese name.
 * SetSpellBook toggles the spell-book root on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuizKokubanGenre : MonoBehaviour
{
    [SerializeField]
    private Image m_ribbon;

    [SerializeField]
    private GameObject m_spellBookRoot;
    [SerializeField]
    private Image m_spellBook;

    [SerializeField]
    private TextMeshProUGUI m_genre;


    /// <summary>
    /// ジャンル表示を行う
    /// </summary>
    /// <param name="genre"></param>
    public void SetGenre(QmaEnums.QuizGenre genre)
    {
        m_ribbon.color = ColorDefine.Get("Genre_" + (int)genre);
        m_spellBook.enabled = false;
        m_genre.text = Utils.GetGenreNameJp(genre);
    }

    public void SetSpellBook(bool spell_book)
    {
        m_spellBookRoot.SetActive(spell_book);
    }
}
