/*
 * Plays a treasure box opening. Start hides the item, and PlayOpen plays the sound and open
 * animation. The item stays hidden until PlayTresurePop is called.
 */
using UnityEngine;

public class GameResultTresure : MonoBehaviour {

    //宝箱系
    public GameObject tresureBoxObj;
    public Animator tresureBoxAnimator;
    public GameObject tresureItemObj;


    public SpriteRenderer tresureSpriteRenderer;

    private void Aeake() {
    }

    // Use this for initialization
    void Start() {
        tresureItemObj.SetActive(false);
    }

    // Update is called once per frame
    void Update() {

    }



    public void PlayOpen() {
        SoundPlayer.PlaySe("SD_BOOTY");
        tresureBoxAnimator.Play("tBox_open");
    }

    public void PlayTresurePop() {
        tresureItemObj.SetActive(true);
    }
}
