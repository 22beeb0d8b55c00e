/*
 * A row of answer chips, one per quiz, that turn into a circle or a cross as each question is
 * judged, together with the current question number. Init must run before SetLog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameAnswerLog : MonoBehaviour
{
    public GameObject objChip;
    public Sprite sprNone;
    public Sprite sprMaru;
    public Sprite sprBatsu;
    public GameObject objLogRoot;
    public Image imgBase;

    [SerializeField]
    private int baseSize = 200;
    [SerializeField]
    private int sizeAdd = 32;

    public Text textQuizNo;

    private GameObject[] objChips;
    private int cur;

    public void Init(uint numQuiz)
    {
        // Chips from an earlier Init are destroyed, so Init can be called again for a new set of
        // quizzes.
        if (objChips != null)
        {
            for(int i = 0; i < objChips.Length; ++i)
            {
                Destroy(objChips[i]);
            }
        }
        
        // The base width grows by sizeAdd per quiz, divided by the base's x scale. With the
        // defaults, 5 quizzes at scale 1 give 200 + 160 = 360.
        imgBase.rectTransform.sizeDelta = new Vector2(baseSize + (sizeAdd * numQuiz) / imgBase.rectTransform.localScale.x, imgBase.rectTransform.sizeDelta.y);
        objChips = new GameObject[numQuiz];
        cur = 0;

        int pixelSize = (int)numQuiz * sizeAdd;
        for (int i = 0; i < numQuiz; ++i)
        {
            objChips[i] = Instantiate(objChip);
            objChips[i].transform.SetParent(objLogRoot.transform);
            // The chips are centred on the root: with 5 quizzes, pixelSize is 160 and chip i sits
            // at -80 + 32i + 16, giving -64, -32, 0, 32 and 64.
            objChips[i].transform.localPosition = new Vector3(-pixelSize * 0.5f + (i * sizeAdd) + sizeAdd * 0.5f, 0f, 0f);
            objChips[i].transform.localScale = Vector3.one;
            
        }
    }

    public void SetLog(QuizBase.JUDGE judge)
    {
        // Results are not recorded while the object is inactive, so the cursor does not advance
        // for those answers.
        if (gameObject.activeSelf == false) {
            return;
        }
        Image img = objChips[cur].GetComponent<Image>();
        // Any judgement other than CORRECT shows the cross sprite.
        if (judge == QuizBase.JUDGE.CORRECT) {
            img.sprite = sprMaru;
        }
        else {
            img.sprite = sprBatsu;
        }
        // The cursor moves one chip per call; more calls than the count given to Init index past
        // the array and throw.
        ++cur;
    }
    
    public void SetCurrentQuizNo(uint no) {
        // The number is stored from 0 and shown from 1.
        textQuizNo.text = (no + 1).ToString();
    }
}
