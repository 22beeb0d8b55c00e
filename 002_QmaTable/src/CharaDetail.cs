/*
 * Shows one character's detail page: portrait, profile, description and voice-actor credit, plus a
 * button that plays a random voice line. Start takes the character from the scene argument's
 * "chara" entry, or Leon when there is no Hashtable argument. It then loads that character's
 * Battle and Menu voices, fills the texts from the cached character instance and sets the
 * portrait. Only after that does it run the base start and wipe the screen open. OnDestroy drops
 * the portrait sprite and unloads the same voice sets, so Start and OnDestroy must use the same
 * charaId and load flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharaDetail : MyPageSceneBase
{
    [SerializeField, ObjNullChecker.NotNull]
    Image     charaImage0;
    [SerializeField, ObjNullChecker.NotNull]
    TMPro.TextMeshProUGUI profileText1;
    [SerializeField, ObjNullChecker.NotNull]
    TMPro.TextMeshProUGUI profileText2;
    [SerializeField, ObjNullChecker.NotNull]
    TMPro.TextMeshProUGUI charaVoiceText;
    [SerializeField, ObjNullChecker.NotNull]
    Button voice;

    /// <summary>
    /// Stays Invalid until Start assigns it; OnDestroy unloads voices for whatever value this
    /// holds.
    /// </summary>
    QmaEnums.CharaId charaId = QmaEnums.CharaId.Invalid;

    [SerializeField, ObjNullChecker.NotNull]
    Button charaInfoback;

    readonly string ImagePath = "SceneData/bg_image/";

    /// <summary>
    /// Always appended to the time-based labels in OnTapVoice, so the random pick has at least
    /// these 16 entries even when no voice detail matches the server time.
    /// </summary>
    readonly List<string> touchVoiceList = new List<string>()
    {
		"QUZ_018",
		"QUZ_019",
		"QUZ_021",
		"QUZ_022",
		"QUZ_023",
		"QUZ_024",
		"QUZ_025",
		"CHA_032",
		"CHA_033",
		"CHA_034",
		"CHA_035",
		"CHA_036",
		"CHA_037",
		"CHA_038",
		"CHA_039",
		"CHA_040",
    };

    public void Close(RequestParameter _parameter)
    {

    }

    public override void Exit()
    {
        base.Exit();
    }

    void OnDestroy()
    {
        charaImage0.sprite = null;

        // Uses the same flags as the Load call in Start so both voice sets loaded for this
        // character are released.
        CharaVoiceController.GetInstance().UnLoad(charaId, CharaVoiceController.LoadType.Battle | CharaVoiceController.LoadType.Menu);
    }

    void OnTapVoice(QmaEnums.CharaId _charaId)
    {
		DateTime currentDateTime = ServerTime.GetDateTime;

		// Voice entries are looked up by current server time, so the set of possible lines can
		// change over time.
		List<QmaTableTypes.CharaVoiceDetail> details = Master.CharaVoiceAccessor.Find(currentDateTime);
		List<string> labels = new List<string>();
		for (int i = 0; i < details.Count; i++)
		{
			labels.Add(details[i].label);
		}
		// タッチ台詞を追加
		labels.AddRange(touchVoiceList);

		// The integer overload of Random.Range excludes the upper bound, giving 0..Count-1; with 4
		// time-based labels plus the 16 touch labels, each line has a 1 in 20 chance.
		int rndIndex = UnityEngine.Random.Range(0, labels.Count);
		string rndLabel = labels[rndIndex];

		// 台詞再生
		SoundPlayer.PlayVoice((SoundPlayer.CharaId)_charaId, rndLabel);
    }

    IEnumerator setupChara(QmaCharacterInstanceData _charaInstanceData)
    {
        CharaData charaData = CharaData.Get(_charaInstanceData.CharaId);
        QmaTableTypes.CharacterDetail charaDetail = Master.CharacterAccessor.Find(_charaInstanceData.CharaId);
        // The sprite is found by naming convention: GenderIdName plus "_up.png" under ImagePath.
        string spriteName = charaData.GenderIdName + "_up.png";
        Sprite sprite = AbUtil.CreateResourceDefault<Sprite>(ImagePath + spriteName);
        charaImage0.sprite = sprite;

        yield return null;
    }

    void Awake()
    {
        base.Awake();

        // Stored as the routine the base scene runs before exiting, so leaving this page first
        // wipes to black.
        CoPreExitUserProcess = coFadeOut();
    }

    protected override IEnumerator Start()
    {
        charaId = QmaEnums.CharaId.Leon;

        Hashtable sceneArg = userData.sceneArg as Hashtable;

        if (sceneArg != null)
        {
            // The argument must carry a CharaId under "chara"; the boxed value is unboxed
            // directly.
            charaId = (QmaEnums.CharaId)sceneArg["chara"];
        }

		// 必要なキャラボイスをLoad
		CharaVoiceController.GetInstance().Load(charaId, CharaVoiceController.LoadType.Battle | CharaVoiceController.LoadType.Menu);

        QmaCharacterInstanceData charaInstanceData = ResponseCacheBase<CharacterCache>.Instance.Find(charaId);

        // The lambda reads the charaId field when tapped, not a copy taken now.
        voice.onClick.AddListener(() => OnTapVoice(charaId));

        profileText1.text = StringUtil.QMCRichTextParse(charaInstanceData.MasterDetail.profile);
        profileText2.text = StringUtil.QMCRichTextParse(charaInstanceData.MasterDetail.description);
        charaVoiceText.text = "CV:" + StringUtil.QMCRichTextParse(charaInstanceData.MasterDetail.chara_voice);

        // The portrait and texts are set before base.Start, and the wipe-out waits for any running
        // wipe, so the page opens already filled.
        yield return setupChara(charaInstanceData);
        yield return base.Start();

        yield return ScreenInfo.WaitWipe();
        ScreenInfo.WipeOut();
    }
    IEnumerator coFadeOut()
    {
        ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false);
        yield return ScreenInfo.WaitWipe();
    }
}
