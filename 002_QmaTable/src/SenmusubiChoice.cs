/*
 * Draws and removes connecting lines for a left/right matching choice. InstantiateLine clones the
 * AdditionalLine template once per choice under a given parent and hides each clone.
 * DrawChoiceLine moves one clone under AddLineParent, centres it between two points, rotates it
 * along them, stretches it to their distance and triggers a directional animation. DeleteLine
 * sends it back to its original parent, hidden. Choice indices must stay below 4, the fixed size
 * of the arrays.
 */
using UnityEngine;
using UnityEngine.UI;

public class SenmusubiChoice : MonoBehaviour {

	public QMAToggle ButtonL;
	public Text ButtonIdL;
	public Text ButtonLabelL;
	public GameObject ButtonPosL;
	public QMAToggle ButtonR;
	public Text ButtonIdR;
	public Text ButtonLabelR;
	public GameObject ButtonPosR;
	public GameObject Line;
    public GameObject AdditionalLine;
    public GameObject CheckMarkL;
    public GameObject CheckMarkR;
    public GameObject LineParent;
    public GameObject AddLineParent;

    /// <summary>
    /// Index i holds choice i's line, its last angle and its home parent.
    /// </summary>
    private GameObject[] toggleLine = new GameObject[4];
    private float[] angle = new float[4];
    private int buttonIndexR = 0;
    private GameObject[] OriginLineParent = new GameObject[4];

    void Start () {
		
	}

    void Update() {

    }

    public void InstantiateLine(int choiceNum , GameObject parent)
    {
        for (int num = 0; num < choiceNum; num++)
        {
            OriginLineParent[num] = parent;
            toggleLine[num] = Instantiate(AdditionalLine);
            toggleLine[num].transform.SetParent(OriginLineParent[num].transform, false);
            toggleLine[num].GetComponent<Image>().gameObject.SetActive(false);

        }

        // The template is hidden after cloning, so only the clones are ever shown.
        AdditionalLine.SetActive(false);
    }

    public void DrawChoiceLine(Vector3 posL, Vector3 posR, int pushIndex , bool bLeft)
    {
        // Rotate adds to the current rotation, so resetting it first keeps angles from piling up
        // over repeated draws.
        toggleLine[pushIndex].GetComponent<Image>().transform.rotation = Quaternion.identity;
        //                                                                          親から移動
        toggleLine[pushIndex].transform.SetParent(AddLineParent.transform , false);

        Transform wld = AddLineParent.transform;
        // posL and posR are local to this object. They are moved to world space and then into
        // AddLineParent's space, where the line's localPosition lives.
        Vector3 localPosL = transform.TransformPoint(posL);
        Vector3 localPosR = transform.TransformPoint(posR);
        Vector3 lineToPosL = wld.InverseTransformPoint(localPosL);
        Vector3 lineToPosR = wld.InverseTransformPoint(localPosR);

        angle[pushIndex] = GetAngle(lineToPosL, lineToPosR);

        float dis = Vector3.Distance(lineToPosL, lineToPosR);
        // Midpoint of the two ends, for example (0,0) and (100,0) give (50,0). The width is set to
        // the distance and the height is kept.
        Vector3 setPos = Vector3.Lerp(lineToPosL, lineToPosR, 0.5f);

        var rect = toggleLine[pushIndex].GetComponent<Image>().rectTransform.rect;
        float posHeight = rect.height;

        toggleLine[pushIndex].GetComponent<Image>().gameObject.SetActive(true);

        //座標
        toggleLine[pushIndex].GetComponent<Image>().transform.localPosition = setPos;

        //回転
        toggleLine[pushIndex].GetComponent<Image>().transform.Rotate(0, 0, angle[pushIndex]);

        //スケール
        toggleLine[pushIndex].GetComponent<RectTransform>().sizeDelta = new Vector2(dis, posHeight);

        if (bLeft)
        {
            // The trigger picks which end the line animates from.
            toggleLine[pushIndex].GetComponent<Animator>().SetTrigger("left2right");
        }
        else
        {
            toggleLine[pushIndex].GetComponent<Animator>().SetTrigger("right2left");
        }
    }

    public void DeleteLine(int choiceIndex)
    {
        toggleLine[choiceIndex].GetComponent<Image>().transform.Rotate(0, 0, 0);

        //                                                                          親から移動
        toggleLine[choiceIndex].transform.SetParent(OriginLineParent[choiceIndex].transform, false);
        toggleLine[choiceIndex].GetComponent<Image>().gameObject.SetActive(false);
    }

    public void SetAnswerIndexR(int index)
    {
        buttonIndexR = index;
    }

    public int GetAnswerIndexR()
    {
        return buttonIndexR;
    }

    /// <summary>
    /// Direction from p1 to p2 in degrees, measured from +x in the range −180 to 180; for example,
    /// (0,0) to (1,1) gives 45. Any z is dropped by the Vector2 parameters.
    /// </summary>
    public float GetAngle(Vector2 p1, Vector2 p2)
    {
        var distance = p2 - p1;
        var radian = Mathf.Atan2(distance.y, distance.x);
        var angle = radian * Mathf.Rad2Deg;
        return angle;
    }

    public void StopAnimation(int choiceNum)
    {
        for (int num = 0; num < choiceNum; num++)
        {
            // A speed of 0 freezes the line animators of the first choiceNum choices where they
            // are.
            toggleLine[num].GetComponent<Animator>().speed = 0;
        }
    }
}
