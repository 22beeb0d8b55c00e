/*
 * Button that steps through a label array on each tap, wrapping back to the first, shows the
 * current label and a dot row marking the position, and passes the new index to a callback. Start
 * replaces any click listeners with onTapButton. Initialize supplies the labels, the start index
 * and the callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class CycleButton : MonoBehaviour
{
    [SerializeField] [ObjNullChecker.NotNull] private Button button;
    [SerializeField] [ObjNullChecker.NotNull] private TextMeshProUGUI text;
    [SerializeField] [ObjNullChecker.NotNull] private TextMeshProUGUI dot;
    [SerializeField] private string[] labels;
    private int index;
    private UnityAction<int> tapAction;

    public int Index { get { return index; } }

    private void Awake()
    {
    }

    // Use this for initialization
    private void Start()
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onTapButton);
    }

    public void Initialize(int _startIndex, string[] _labels, UnityAction<int> _tapAction)
    {
        index = _startIndex;
        labels = _labels;
        tapAction = _tapAction;
        // _startIndex must lie within _labels; a null array fails here.
        text.text = labels[index];

        setDotText(index, labels.Length);
    }

    private void onTapButton()
    {
        SoundPlayer.PlaySe("SD_QUIZ_GENRE_SELECT");
        if (labels != null)
        {
            index = index + 1;
            // Wraps around: with 3 labels, index 2 goes back to 0.
            if (labels.Length <= index) index = 0;

            text.text = labels[index];

            setDotText(index, labels.Length);
        }

        // Skips a callback with no target, such as a static method, and one whose Unity target has
        // been destroyed.
        if (tapAction != null && tapAction.Target != null && !tapAction.Target.Equals(null))
        {
            tapAction(index);
        }
    }

    /// <summary>
    /// Builds one symbol per label, filled at the current one and separated by spaces; now 1, max 3
    /// gives "○ ● ○".
    /// </summary>
    private void setDotText(int _now, int _max)
    {
        string t = string.Empty;
        for (int i = 0; i < _max; i++)
        {
            if (i == _now)
                t += "●";
            else
                t += "○";

            if (i != _max - 1)
                t += " ";
        }

        dot.text = t;
    }
}
