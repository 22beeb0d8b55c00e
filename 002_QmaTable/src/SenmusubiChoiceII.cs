/*
 * Shows one matching line between a left and a right button, and animates both button collision
 * images. The single Line lives under LineParent. SetPivot chooses which end it is anchored at,
 * and SetDecideLine places, rotates and sizes it, then triggers its colour from bActiveLine. Once
 * a side gets the "correct" trigger, a flag latches so that the reset methods leave that side's
 * animation alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class SenmusubiChoiceII : MonoBehaviour
{
    public Text ButtonLabelL;
    public GameObject ButtonPosL;
    public GameObject ButtonCollisionL;
    public GameObject ButtonCollisionImageL;
    public Text ButtonLabelR;
    public GameObject ButtonPosR;
    public GameObject ButtonCollisionR;
    public GameObject ButtonCollisionImageR;
    public GameObject Line;
    public GameObject LineParent;

    /// <summary>
    /// Chooses the trigger in SetDecideLine: "confirm" when set, "correct" otherwise.
    /// </summary>
    bool bActiveLine = false;
    bool bSetAnimatorCorrectL = false;
    bool bSetAnimatorCorrectR = false;
    

    void Start()
    {
    }
    void Update()
    {
    }

    public void InstantiateLine(int choiceNum, GameObject parent)
    {
        // Both arguments are ignored. Assigning transform.parent keeps the line's world position
        // while reparenting it.
        Line.transform.parent = LineParent.transform;
        Line.SetActive(false);
    }

    private float SetCurrentPositionToAngle(Vector2 startPos, Vector2 endPos)
    {
        // Angle from start to end converted to degrees; for example, (0,0) to (0,5) gives 90.
        float angle = Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x);

        float rotateAngle = angle * 180 / Mathf.PI;

        return rotateAngle;
    }

    public void ResetLine()
    {
        Line.SetActive(false);
    }

    public void SetDecideLine(Vector3 lineToPosL, Vector3 lineToPosR , float lineDistance)
    {
        Line.SetActive(true);

        Transform wld = LineParent.transform;

        // lineToPosL is taken as a world point and converted into LineParent's space. Together
        // with the pivot from SetPivot, this anchors the line at that point.
        Line.transform.localPosition = wld.InverseTransformPoint(lineToPosL);

        Quaternion angle = Quaternion.Euler(0, 0, SetCurrentPositionToAngle(lineToPosL, lineToPosR));
        // The rotation is set in world space, and the angle is taken from the raw input points.
        Line.transform.rotation = angle;

        RectTransform RT = Line.GetComponent<RectTransform>();
        // Only the width changes, to lineDistance, and the existing height is kept.
        RT.sizeDelta = new Vector2(lineDistance, RT.sizeDelta.y);

        if (GetLineState())
        {
            SetChoiceStateLineColor(true);
        }
        else
        {
            SetAnswerLineColor(true);
        }
    }

    public void SetPivot(bool bLeftStart)
    {
        if (bLeftStart)
        {
            // Pivot x of 0 anchors the line at its left end and 1 at its right end, so the line
            // extends away from the chosen side; y is kept.
            Line.GetComponent<RectTransform>().pivot = new Vector2(0 , Line.GetComponent<RectTransform>().pivot.y);
        }
        else
        {
            Line.GetComponent<RectTransform>().pivot = new Vector2(1, Line.GetComponent<RectTransform>().pivot.y);
        }
    }

    public GameObject GetLineObject()
    {
        return Line;
    }

    public void SetActiveLine(bool bActive)
    {
        bActiveLine = bActive;
    }

    public bool GetLineState()
    {
        return bActiveLine;
    }

    public void SetAnswerLineColor(bool bAnswer)
    {
        if (bAnswer)
        {
            Line.GetComponent<Animator>().SetTrigger("correct");
        }
        else
        {
            Line.GetComponent<Animator>().SetTrigger("wrong");
        }
    }

    public void SetChoiceStateLineColor(bool bChoice)
    {
        if (bChoice)
        {
            Line.GetComponent<Animator>().SetTrigger("confirm");
        }
        else
        {
            Line.GetComponent<Animator>().SetTrigger("edit");
        }
    }

    public void SetAnimatorChoiceLine(bool bLeft)
    {
        if (bLeft)
        {
            ButtonCollisionImageL.GetComponent<Animator>().SetTrigger("edit");
        }
        else
        {
            ButtonCollisionImageR.GetComponent<Animator>().SetTrigger("edit");
        }
    }

    public void SetAnimatorCorrectAnswer(bool bLeft)
    {
        if (bLeft)
        {
            // Latches the side as correct, which blocks later "default" triggers from
            // ResetAnimator and ResetAllAnimator.
            bSetAnimatorCorrectL = true;
            ButtonCollisionImageL.GetComponent<Animator>().SetTrigger("correct");
        }
        else
        {
            bSetAnimatorCorrectR = true;
            ButtonCollisionImageR.GetComponent<Animator>().SetTrigger("correct");
        }
    }

    public void SetAnimatorWrongAnswer(bool bLeft)
    {
        if (bLeft)
        {
            ButtonCollisionImageL.GetComponent<Animator>().SetTrigger("wrong");
        }
        else
        {
            ButtonCollisionImageR.GetComponent<Animator>().SetTrigger("wrong");
        }
    }

    public void ResetAnimator(bool bLeft)
    {
        if (bLeft == true)
        {
            // A side that was marked correct keeps its animation.
            if (bSetAnimatorCorrectL == false)
            {
                ButtonCollisionImageL.GetComponent<Animator>().SetTrigger("default");
            }
        }
        else
        {
            if (bSetAnimatorCorrectR == false)
            {
                ButtonCollisionImageR.GetComponent<Animator>().SetTrigger("default");
            }
        }
    }

    public void ResetAllAnimator()
    {
        if (bSetAnimatorCorrectL == false)
        {
            ButtonCollisionImageL.GetComponent<Animator>().SetTrigger("default");
        }

        if (bSetAnimatorCorrectR == false)
        {
            ButtonCollisionImageR.GetComponent<Animator>().SetTrigger("default");
        }
    }

    /// <summary>
    /// bSet is ignored; the same button sound always plays.
    /// </summary>
    public void PlayLineSE(bool bSet)
    {
        SoundPlayer.PlaySe("SD_BUTTON1");
    }
}
