/*
 * Shows a popup with a title and one text line per string. Each Open destroys the lines it spawned
 * before, clones a template Text under a parent for every entry, and rebinds the close button to
 * play a sound and hide the window.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class GachaWindow : MonoBehaviour
{
    [SerializeField]
    [ObjNullChecker.NotNull]
    public TextMeshProUGUI m_textTitle;

    [SerializeField]
    [ObjNullChecker.NotNull]
    public RectTransform m_transParent;

    [SerializeField]
    [ObjNullChecker.NotNull]
    public Text m_textCont;

    [SerializeField]
    [ObjNullChecker.NotNull]
    public Button m_button;

    List<Text> m_listString=new List<Text>();

    //! リストを表示する
    public void Open(string title, List<string> listStr) {
        this.gameObject.SetActive(true);

        SoundPlayer.PlaySe("SD_MODE_SELECT");
        this.m_textTitle.text = title;

        // 古い画面を削除する
        if (m_listString.Count > 0) {
            foreach (Text text in m_listString) {
                Destroy(text.gameObject);
            }
        }

        m_listString.Clear();

        // 配置する
        foreach (string str1 in listStr) {

            GameObject obj1 = Instantiate(m_textCont.gameObject) as GameObject;
            Text     text1 = obj1.GetComponent<Text>();

            // false keeps the clone's local layout values; activation is explicit so clones show
            // even when the template is hidden.
            obj1.transform.SetParent(m_transParent, false);
            obj1.SetActive(true);

            text1.text = str1;
            m_listString.Add( text1);
        }

        // 閉じるボタンを設定ｓる
        this.m_button.onClick.RemoveAllListeners();
        this.m_button.onClick.AddListener( delegate {

            SoundPlayer.PlaySe("SD_TEACHER2");
            gameObject.SetActive(false);

        });
    }

}
