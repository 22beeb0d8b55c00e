/*
 * Runs one character's message. Create loads the character's menu voice, picks a face and spawns a
 * StoryChara under storyCharaObject. After waiting for the intro animation and the voice load, it
 * types out the master-data message with its voice. It keeps running until the player taps after
 * the message has fully appeared, so callers can yield on it. OnDestroy unloads the voice for the
 * charaId that Create stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static ObjNullChecker;
using QScript.Function.ADV;


public class OpenCharacterMessagePrefab : MonoBehaviour
{
    //=========================================================
    // SerializeField
    //=========================================================
    [SerializeField]
    [NotNull]
    [Header("GameObject")]
    private GameObject storyCharaObject;

    [SerializeField]
    [NotNull]
    private StoryMessageBox messageBox;

    [SerializeField]
    [NotNull]
    private Animator animator;


    //=========================================================
    // overrideMethod
    //=========================================================

    private void Awake()
    {   

    }

    /// <summary>
    /// If Create never ran, charaId is still Invalid, and that value is what gets passed to UnLoad.
    /// </summary>
    private void OnDestroy()
    {
        CharaVoiceController.GetInstance().UnLoad(charaId, CharaVoiceController.LoadType.Menu);
    }

    public IEnumerator Create(QmaEnums.CharaId _charaId)
    {
        charaId = _charaId;
        CharaVoiceController.GetInstance().Load(charaId, CharaVoiceController.LoadType.Menu);

        var facePattern = QScript.Function.ADV.FacePattern.Happy;

        // Kaile and Thanders use Joy, Taiga and Malariya use Normal, and every other character
        // keeps the Happy default.
        switch(_charaId)
        {
            case QmaEnums.CharaId.Kaile:
                 facePattern = QScript.Function.ADV.FacePattern.Joy;
                break;

            case QmaEnums.CharaId.Thanders:
                 facePattern = QScript.Function.ADV.FacePattern.Joy;
                break;

            case QmaEnums.CharaId.Taiga:
                 facePattern = QScript.Function.ADV.FacePattern.Normal;
                break;

            case QmaEnums.CharaId.Malariya:
                 facePattern = QScript.Function.ADV.FacePattern.Normal;
                break;

        }

        var charaDetail = Master.CharacterAccessor.Find(charaId);

        var charaName = charaDetail.name;
        var message   = StringUtil.QMCRichTextParse(charaDetail.get_message);
        var label     = charaDetail.get_voice;

        StoryChara storyChara = StoryChara.Create(charaName);
        storyChara.gameObject.transform.SetParent(storyCharaObject.transform,false);
        storyChara.SetDispEnable(true,0);  // 表示
        storyChara.SetFace(facePattern);

        // The wait covers the prefab's OpenCharacterMessage animation before the balloon appears.
        float time = Utils.GetAnimationTime(animator, "OpenCharacterMessage");
        yield return new WaitForSeconds(time);

        // Converts between the two CharaId enums by numeric value, so their numbering must match.
        while(SoundPlayer.IsMenuVoiceLoading((SoundPlayer.CharaId)charaId))
        {
            yield return null;
        }

        messageBox.SetName(charaName);
        messageBox.SetMessage(message);
        messageBox.PlayBaloon(BaloonType.NormalCenter, false);
        messageBox.SetFingerVisible(false);
        messageBox.PlayMessage();

        SoundPlayer.PlayVoice(label);

        // A tap while the text is still typing skips to its end. Only a tap after the text is
        // complete ends the coroutine, so a single tap never does both.
        while(true)
        {
            bool bTapped = 0 < QMAInput.GetTapCount();
            if (!messageBox.IsEndMessage())
            {
                // 表示途中なのでスキップ
                if (bTapped)
                {
                    messageBox.SkipMessage();
                }
            }
            else
            {
                // 表示完了
                if (bTapped)
                {
                    break;
                }
            }
            yield return null;
        }
    }


    //=========================================================
    // private vars
    //=========================================================
    private QmaEnums.CharaId charaId = QmaEnums.CharaId.Invalid;
}
