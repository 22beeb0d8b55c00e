/*
 * Runs a hand-operated sound test screen. Start looks up the UI objects by their hierarchy paths,
 * initialises SoundPlayer, fills the BGM, SE and scene dropdowns, and shows the two slider values.
 * Dropdown, slider and button callbacks pass the selected label or index to SoundPlayer and keep
 * the returned track ids. Update polls the voice track every frame to pick one of three face
 * images by voice level and to write playback status into a text console. Choosing a scene unloads
 * the previous story voices, loads the new set in a coroutine, and refills the voice dropdown with
 * the loaded clips in the VOICE category.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////////////////////
public class sound_test : MonoBehaviour
{
    // [仕様・アプリの挙動]変更不可領域 ここから
    private const int screenWidth  = 480;	// スクリーンサイズ：幅
    private const int screenHeight = 720;	// スクリーンサイズ：高さ
    // [仕様・アプリの挙動]変更不可領域 ここまで

    // [画像資料の動作を確認するための実装]コールバック用のメンバ変数
    private static  GameObject ren0;
    /// <summary>
    /// ren0, ren1 and ren2 are face images, and Update keeps exactly one of them active, chosen by
    /// the current voice level of VoiceTrackId.
    /// </summary>
    private static  GameObject ren1;
    private static  GameObject ren2;
    /// <summary>
    /// These console objects hold the Text components that SetToConsole, SetToConsoleBgm and
    /// SetToConsoleSfx overwrite. They are static so those static helpers can reach them, and they
    /// stay null until Start finds them, so the helpers only work after Start.
    /// </summary>
    private static  GameObject consoleMes;
    private static  GameObject consoleSfx;
    private static  GameObject consoleBgm;
    /// <summary>
    /// Start fills these with GameObject.Find by object name. Find returns null when no active
    /// object has that name, and the GetComponent call on null then throws, so the names must match
    /// the scene.
    /// </summary>
    private         Dropdown   DropdownBgm;
    private         Dropdown   DropdownSfx;
    private         Dropdown   DropdownVoices;
    private         Dropdown   DropdownScenes;
    private         Slider     sliderBgm;
    private         Slider     sliderSfx;
    // [画像資料の動作を確認するための実装]テスト用のメンバ変数
    private static  int        BgmTrackId       = 0;
    private static  int        SfxTrackId       = 0;
    private static  int        VoiceTrackId     = 0;
    /// <summary>
    /// Selection cursors. idxBgm is shared between the BGM dropdown and CallBgm's stepping. idxSe
    /// and idxVoice follow their dropdowns and are clamped by the Inc and Dec buttons.
    /// </summary>
    private static  int        idxBgm           = 0;
    private static  int        idxSe            = 0;
    private static  int        idxStory         = 0;
    private static  int        idxVoice         = 0;
    /// <summary>
    /// Volumes handed to SoundPlayer.SetAudioVolume. Start seeds them from SoundPlayer and then
    /// overwrites the BGM and SE values from the sliders.
    /// </summary>
    private static  int        VolBgm           = 0;
    private static  int        VolSfx           = 0;
    private static  int        VolVce           = 0;
    private static  float      labelVolBgm      = 8.0f;
    /// <summary>
    /// labelVolSfx is the last SE slider value. The SE callbacks show it, and IncSfxValue and
    /// DecSfxValue push it back onto the slider.
    /// </summary>
    private static  float      labelVolSfx      = 8.0f;
    private static  float      labelVolVoice    = 8.0f;
    /// <summary>
    /// Last voice status written to the console. Because it starts at PLAY, an initial PLAY is not
    /// reported, but the first different status is.
    /// </summary>
    private static  USnd.AudioDefine.INSTANCE_STATUS  old_stat = USnd.AudioDefine.INSTANCE_STATUS.PLAY;
    /// <summary>
    /// Scene picked in the scene dropdown. It stays null until the first change, and CallVoice does
    /// nothing while it is null.
    /// </summary>
    private static  string     SelectedScene;
    private static  string[]   metis_test = new string[] {"VOM_MTS_OP_001", "VOM_MTS_OP_002", "VOM_MTS_OP_003",
                                                          "VOM_MTS_OP_004", "VOM_MTS_OP_005", "VOM_MTS_OP_006",
                                                          "VOM_MTS_OP_007", "VOM_MTS_OP_008", "VOM_MTS_OP_009",
                                                          "VOM_MTS_OP_010", "VOM_MTS_OP_011", "VOM_MTS_OP_012",
                                                          "VOM_MTS_OP_013", "VOM_MTS_OP_014", "VOM_MTS_OP_015",
                                                          "VOM_MTS_OP_016", "VOM_MTS_OP_017", "VOM_MTS_OP_018",
                                                          "VOM_MTS_OP_019"};
    private static  string[] metis_sys  = new string[] {"VOM_MTS_SYS_001", "VOM_MTS_SYS_002", "VOM_MTS_SYS_003",
                                                          "VOM_MTS_SYS_004", "VOM_MTS_SYS_005", "VOM_MTS_SYS_006", 
                                                          "VOM_MTS_SYS_007", "VOM_MTS_SYS_008", "VOM_MTS_SYS_009",
                                                          "VOM_MTS_SYS_010", "VOM_MTS_SYS_011", "VOM_MTS_SYS_012",
                                                          "VOM_MTS_SYS_013", "VOM_MTS_SYS_014", "VOM_MTS_SYS_015",
                                                          "VOM_MTS_SYS_016", "VOM_MTS_SYS_017", "VOM_MTS_SYS_018",
                                                          "VOM_MTS_SYS_019", "VOM_MTS_SYS_020", "VOM_MTS_SYS_021",
                                                          "VOM_MTS_SYS_022", "VOM_MTS_SYS_023", "VOM_MTS_SYS_024",
                                                          "VOM_MTS_SYS_025", "VOM_MTS_SYS_026", "VOM_MTS_SYS_027",
                                                          "VOM_MTS_SYS_028", "VOM_MTS_SYS_029", "VOM_MTS_SYS_030",
                                                          "VOM_MTS_SYS_031", "VOM_MTS_SYS_032", "VOM_MTS_SYS_033",
                                                          "VOM_MTS_SYS_034", "VOM_MTS_SYS_035", "VOM_MTS_SYS_036",
                                                          "VOM_MTS_SYS_037", "VOM_MTS_SYS_038", "VOM_MTS_SYS_039",
                                                          "VOM_MTS_SYS_040", "VOM_MTS_SYS_041", "VOM_MTS_SYS_042",
                                                          "VOM_MTS_SYS_043", "VOM_MTS_SYS_044", "VOM_MTS_SYS_045", 
                                                          "VOM_MTS_SYS_046", "VOM_MTS_SYS_047", "VOM_MTS_SYS_048",
                                                          "VOM_MTS_SYS_049", "VOM_MTS_SYS_050", "VOM_MTS_SYS_051",
                                                          "VOM_MTS_SYS_052", "VOM_MTS_SYS_053", "VOM_MTS_SYS_054",
                                                          "VOM_MTS_SYS_055", "VOM_MTS_SYS_056", "VOM_MTS_SYS_057",
                                                          "VOM_MTS_SYS_058", "VOM_MTS_SYS_059", "VOM_MTS_SYS_060",
                                                          "VOM_MTS_SYS_061", "VOM_MTS_SYS_062", "VOM_MTS_SYS_063",
                                                          "VOM_MTS_SYS_064", "VOM_MTS_SYS_065", "VOM_MTS_SYS_066",
                                                          "VOM_MTS_SYS_067", "VOM_MTS_SYS_068", "VOM_MTS_SYS_069",
                                                          "VOM_MTS_SYS_070", "VOM_MTS_SYS_071", "VOM_MTS_SYS_072",
                                                          "VOM_MTS_SYS_073", "VOM_MTS_SYS_074", "VOM_MTS_SYS_075",
                                                          "VOM_MTS_SYS_076", "VOM_MTS_SYS_077", "VOM_MTS_SYS_078",
                                                          "VOM_MTS_SYS_079", "VOM_MTS_SYS_080", "VOM_MTS_SYS_081",
                                                          "VOM_MTS_SYS_082", "VOM_MTS_SYS_083", "VOM_MTS_SYS_084",
                                                          "VOM_MTS_SYS_085", "VOM_MTS_SYS_086", "VOM_MTS_SYS_087"};
    /// <summary>
    /// Cursors into thList and maList, advanced by f3 and f4 respectively.
    /// </summary>
    private static  int        thVoice    = 0;
    private static  int        maVoice    = 0;
    /// <summary>
    /// Voice labels that f3 plays one per call in array order, wrapping after the last entry.
    /// </summary>
    private static  string[]   thList     = new string[] {"VOM_B04_BTL_001", "VOM_B04_BTL_002", "VOM_B04_BTL_003",
                                                          "VOM_B04_BTL_004", "VOM_B04_BTL_005", "VOM_B04_BTL_006",
                                                          "VOM_B04_BTL_007", "VOM_B04_BTL_008", "VOM_B04_BTL_009",
                                                          "VOM_B04_BTL_010", "VOM_B04_BTL_011", "VOM_B04_BTL_012",
                                                          "VOM_B04_BTL_013", "VOM_B04_BTL_014", "VOM_B04_BTL_015",
                                                          "VOM_B04_BTL_016", "VOM_B04_BTL_017", "VOM_B04_BTL_018",
                                                          "VOM_B04_BTL_019", "VOM_B04_BTL_020", "VOM_B04_BTL_021",
                                                          "VOM_B04_BTL_022", "VOM_B04_BTL_023",
                                                          "VOM_B04_CHA_001", "VOM_B04_CHA_002", "VOM_B04_CHA_003",
                                                          "VOM_B04_CHA_004", "VOM_B04_CHA_005", "VOM_B04_CHA_006",
                                                          "VOM_B04_CHA_007", "VOM_B04_CHA_008", "VOM_B04_CHA_009",
                                                          "VOM_B04_CHA_010", "VOM_B04_CHA_011", "VOM_B04_CHA_012",
                                                          "VOM_B04_CHA_013", "VOM_B04_CHA_014", "VOM_B04_CHA_015",
                                                          "VOM_B04_CHA_016", "VOM_B04_CHA_017", "VOM_B04_CHA_018",
                                                          "VOM_B04_CHA_019", "VOM_B04_CHA_020", "VOM_B04_CHA_021",
                                                          "VOM_B04_CHA_022", "VOM_B04_CHA_023", "VOM_B04_CHA_024",
                                                          "VOM_B04_CHA_025", "VOM_B04_CHA_026", "VOM_B04_CHA_027",
                                                          "VOM_B04_CHA_028", "VOM_B04_CHA_029", "VOM_B04_CHA_030",
                                                          "VOM_B04_CHA_031", "VOM_B04_CHA_032", "VOM_B04_CHA_033",
                                                          "VOM_B04_CHA_034", "VOM_B04_CHA_035", "VOM_B04_CHA_036",
                                                          "VOM_B04_CHA_037", "VOM_B04_CHA_038", "VOM_B04_CHA_039",
                                                          "VOM_B04_CHA_040", "VOM_B04_CHA_053", "VOM_B04_CHA_054",
                                                          "VOM_B04_CHA_055", "VOM_B04_QUZ_018", "VOM_B04_QUZ_019",
                                                          "VOM_B04_QUZ_021", "VOM_B04_QUZ_022", "VOM_B04_QUZ_025"};
    private static  string[]   maList     = new string[] {"VOM_G04_BTL_001", "VOM_G04_BTL_002", "VOM_G04_BTL_003",
                                                          "VOM_G04_BTL_004", "VOM_G04_BTL_005", "VOM_G04_BTL_006",
                                                          "VOM_G04_BTL_007", "VOM_G04_BTL_008", "VOM_G04_BTL_009",
                                                          "VOM_G04_BTL_010", "VOM_G04_BTL_011", "VOM_G04_BTL_012",
                                                          "VOM_G04_BTL_013", "VOM_G04_BTL_014", "VOM_G04_BTL_015",
                                                          "VOM_G04_BTL_016", "VOM_G04_BTL_017", "VOM_G04_BTL_018",
                                                          "VOM_G04_BTL_019", "VOM_G04_BTL_020", "VOM_G04_BTL_021",
                                                          "VOM_G04_BTL_022", "VOM_G04_BTL_023",
                                                          "VOM_G04_CHA_001", "VOM_G04_CHA_002", "VOM_G04_CHA_003",
                                                          "VOM_G04_CHA_004", "VOM_G04_CHA_005", "VOM_G04_CHA_006",
                                                          "VOM_G04_CHA_007", "VOM_G04_CHA_008", "VOM_G04_CHA_009",
                                                          "VOM_G04_CHA_010", "VOM_G04_CHA_011", "VOM_G04_CHA_012",
                                                          "VOM_G04_CHA_013", "VOM_G04_CHA_014", "VOM_G04_CHA_015",
                                                          "VOM_G04_CHA_016", "VOM_G04_CHA_017", "VOM_G04_CHA_018",
                                                          "VOM_G04_CHA_019", "VOM_G04_CHA_020", "VOM_G04_CHA_021",
                                                          "VOM_G04_CHA_022", "VOM_G04_CHA_023", "VOM_G04_CHA_024",
                                                          "VOM_G04_CHA_025", "VOM_G04_CHA_026", "VOM_G04_CHA_027",
                                                          "VOM_G04_CHA_028", "VOM_G04_CHA_029", "VOM_G04_CHA_030",
                                                          "VOM_G04_CHA_031", "VOM_G04_CHA_032", "VOM_G04_CHA_033",
                                                          "VOM_G04_CHA_034", "VOM_G04_CHA_035", "VOM_G04_CHA_036",
                                                          "VOM_G04_CHA_037", "VOM_G04_CHA_038", "VOM_G04_CHA_039",
                                                          "VOM_G04_CHA_040", "VOM_G04_CHA_053", "VOM_G04_CHA_054",
                                                          "VOM_G04_CHA_055", "VOM_G04_QUZ_018", "VOM_G04_QUZ_019",
                                                          "VOM_G04_QUZ_021", "VOM_G04_QUZ_022", "VOM_G04_QUZ_025"};
    private static  int        idx              = 0;
    private static  string[]   testSfxList      = new string[] {/* 効果音確認用 */
        "SD_TAKARA", "SD_RUN_NEAR1", "SD_M_ACTIVATE2", "SD_CHIME1", "SD_BIRD2", "SD_M_ACTIVATE1", "SD_SEI_MOVE1",
        "SD_KAKUSEI1", "SD_HOUKI_SPEEDUP", "SD_BUTSUKARU1", "SD_KNOCK1", "SD_HAKAI1"};
    private static  string[]   CharaIdList      = new string[] { "VOM_B00_", "VOM_B01_", "VOM_B02_", "VOM_B03_", "VOM_B04_", "VOM_B05_",
              "VOM_B06_", "VOM_B07_", "VOM_B08_", "VOM_G00_", "VOM_G01_", "VOM_G02_", "VOM_G03_", "VOM_G04_", "VOM_G05_", "VOM_G06_",
              "VOM_G07_", "VOM_G08_", "VOM_G09_", "VOM_G10_", "VOM_G11_" };
    private static  string[]   NumberList       = new string[] { "ACT_001", "ACT_002", "ACT_003", "ACT_004", "ACT_005"
                              , "ACT_006", "ACT_007", "ACT_008", "BTL_001", "BTL_002", "BTL_003", "BTL_004", "BTL_005", "BTL_006"
                              , "BTL_007", "BTL_008", "BTL_009", "BTL_010", "BTL_011", "BTL_012", "BTL_013", "BTL_014", "BTL_015", "BTL_016"
                              , "BTL_017", "BTL_018", "BTL_019", "BTL_020", "BTL_021", "BTL_022", "BTL_023", "CHA_001", "CHA_002", "CHA_003"
                              , "CHA_004", "CHA_005", "CHA_006", "CHA_007", "CHA_008", "CHA_009", "CHA_010", "CHA_011", "CHA_012", "CHA_013"
                              , "CHA_014", "CHA_015", "CHA_016", "CHA_017", "CHA_018", "CHA_019", "CHA_020", "CHA_021", "CHA_022", "CHA_023"
                              , "CHA_024", "CHA_025", "CHA_026", "CHA_027", "CHA_028", "CHA_029", "CHA_030", "CHA_031", "CHA_032", "CHA_033"
                              , "CHA_034", "CHA_035", "CHA_036", "CHA_037", "CHA_038", "CHA_039", "CHA_040", "CHA_041", "CHA_042", "CHA_043"
                              , "CHA_044", "CHA_045", "CHA_046", "CHA_047", "CHA_048", "CHA_049", "CHA_050", "CHA_051", "CHA_052", "CHA_053"
                              , "CHA_054", "CHA_055", "CHA_056"
                              , "QUZ_001", "QUZ_002", "QUZ_003", "QUZ_004", "QUZ_005", "QUZ_006", "QUZ_007", "QUZ_008", "QUZ_009", "QUZ_010"
                              , "QUZ_011", "QUZ_012", "QUZ_013", "QUZ_014", "QUZ_015", "QUZ_016", "QUZ_017", "QUZ_018", "QUZ_019", "QUZ_020"
                              , "QUZ_021", "QUZ_022", "QUZ_023", "QUZ_024", "QUZ_025", "QUZ_026"
                              };
    private static  string[]   fileList;
    private static  string[]   clipList;
    /// <summary>
    /// Last bundle fetched by AssetBundleTest. Each fetched bundle is also appended to soundABList.
    /// </summary>
    private static AbmBehaviour.AssetBundleBehaviour bundle;
    /// <summary>
    /// Labels that setLoadLabelList turns into toggles, one toggle per non-empty entry.
    /// </summary>
    private         string[]   labelListName;
    // [画像資料の動作を確認するための実装]テスト用のメンバ変数

    // ...ゲームの起動中ずっと生存するデータ
    private static string[]    VoiceLabels;
    // ...様々容量の大きなAudioClipデータ
    private List<AbmBehaviour.AssetBundleBehaviour>    soundABList = new List<AbmBehaviour.AssetBundleBehaviour>();
    // ...ロードするサウンドファイルを表示しておくLabels
    private TextAsset          labelList     = null;
    private Text               loadingInfo;
    /// <summary>
    /// Template toggle: setLoadLabelList reuses it for the first label and clones it for the
    /// others. toggleList holds the toggles currently shown.
    /// </summary>
    private Toggle             baseUI;
    private List<Toggle>       toggleList    = new List<Toggle>();


// 優先：BGM・SE・VOICE 再生･停止
////////////////////////////////////////////////////////////////////////////////

////////////////////////////////////////////////////////////////////////////////
///// ここからはMonoBehaviourでの更新記述/////
////////////////////////////////////////////////////////////////////////////
    private void Start()
    {
// [仕様・アプリの挙動]変更不可領域 ここから
        Screen.SetResolution( screenWidth, screenHeight, false, 60 );	// スクリーンサイズ指定
        Cursor.visible = true;	// カーソル表示指定
// [仕様・アプリの挙動]変更不可領域 ここまで

 
// [画像資料の動作を確認するための実装]コールバック用の実装
        ren0 = GameObject.Find("Canvas/leo_x_face_blink3_hum");
        // Object paths under Canvas must match the scene hierarchy. Update toggles ren0 to ren2
        // every frame and would throw if any of them was not found here.
        ren1 = GameObject.Find("Canvas/leo_x_face_correct1_hum");
        ren2 = GameObject.Find("Canvas/leo_x_face_correct2_hum");
        consoleMes = GameObject.Find("Canvas/Text_Label_Path");        
        consoleBgm = GameObject.Find("Canvas/Text_Label_BgmVol");        
        consoleSfx = GameObject.Find("Canvas/Text_Label_SfxVol");        
        DropdownBgm = GameObject.Find("DropdownBgm").GetComponent<Dropdown>();
        DropdownSfx = GameObject.Find("DropdownSfx").GetComponent<Dropdown>();
        DropdownVoices = GameObject.Find("DropdownVoices").GetComponent<Dropdown>();
        DropdownScenes = GameObject.Find("DropdownScenes").GetComponent<Dropdown>();
        sliderBgm = GameObject.Find("Slider (BGM)").GetComponent<Slider>();
        sliderSfx = GameObject.Find("Slider (SFX)").GetComponent<Slider>();

// アセットバンドルの管理が可能に
        SoundPlayer.Init();
        // Init runs before any other SoundPlayer call in this class, and the volumes it holds are
        // copied here as starting values.
        VolBgm = SoundPlayer.VolBgm;
        VolSfx = SoundPlayer.VolSfx;
        VolVce = SoundPlayer.VolVce;

        // Each dropdown block runs only when its reference is non-null; UnityEngine.Object
        // converts to false for null or destroyed objects.
        if (DropdownSfx) {
        // Some labels appear twice, such as SD_TARAI_HIT3 and SD_TARAI_S. AddOptions keeps
        // duplicates, so they show as separate entries that play the same label.
        string[] SeList = {
            "SD_AD_GAUGE_UP2",
            "SD_APPEAR1",
            "SD_BA_LOSE",
            "SD_BUTTON1",
            "SD_BUTTON2",
            "SD_CHARA_EFFECT",
            "SD_CLEAR",
            "SD_COIN_GET",
            "SD_DAMAGE",
            "SD_DAN_ARROW_2",
            "SD_DAN_B_ARRIVE",
            "SD_DAN_B_HIT",
            "SD_DAN_B_SONG",
            "SD_DAN_FAIL",
            "SD_DAN_FANFARE",
            "SD_DAN_FLASH",
            "SD_DAN_GET_STONE",
            "SD_DAN_S_FIRE",
            "SD_DAN_S_HIT",
            "SD_FEVER",
            "SD_GAME_COUNT1",
            "SD_HIT",
            "SD_JA_CURE",
            "SD_KONAMILOGO",
            "SD_MARI1",
            "SD_MC_SKILL_F1",
            "SD_MODE_SELECT",
            "SD_NO1",
            "SD_NO2",
            "SD_OK",
            "SD_QUIZ_ENTER",
            "SD_QUIZ_GENRE_SELECT",
            "SD_QUIZ_SELECT",
            "SD_REEL",
            "SD_SHEET_ENTER1",
            "SD_START",
            "SD_START2",
            "SD_TAKARA",
            "SD_TARAI_HIT3",
            "SD_TEACHER1",
            "SD_TEACHER2",
            "SD_TEKI_TURN",
            "SD_THUNDER2",
            "SD_THUNDER3",
            "SD_TIMECOUNT1",
            "SD_TOUCH",
            "SD_WALK_BOY",
            "SD_WALK_GIRL",
            "SD_WIN",
            "SD_YES1",
            "SD_YES2",
            "SD_DAN_S_OUT",
            "SD_TARAI_FALL",
            "SD_TARAI_HIT",
            "SD_TARAI_HIT3",
            "SD_ZIRIRI2",
            "SD_GACYA_01",
            "SD_GACYA_02",
            "SD_GACYA_03",
            "SD_GACYA_04_SR",
            "SD_GACYA_04_SSR",
            "SD_GACYA_04_UR",
            "SD_GACYA_05_N",
            "SD_GACYA_05_R",
            "SD_GACYA_05_SR",
            "SD_GACYA_05_SSR",
            "SD_GACYA_05_UR",
            "SD_DAN_B_CUT",
            "SD_DAN_B_INSECT",
            "SD_DAN_TIME_SAFE2",
            "SD_ENM_WI_VERNIER",
            "SD_CHANGE",
            "SD_OK2",
            "SD_SHOP_TAB",
            "SD_SLOT",
            "SD_TARGET",
            "SD_WARNING",
            "SD_DAN_POINT",
            "SD_BOOTY",
            "SD_M_VANISH1",
            "SD_M_VANISH2",
            "SD_Q_START1",
            "SD_SPEAR1", "SD_SPEAR2", "SD_SPEAR3", "SD_TARAI_S", "SD_T_ALARM", "SD_T_APPEAR", "SD_T_CUT_IN", "SD_T_KAKUHEN", "SD_T_MIMIC",
            "SD_T_SWAY", "SD_T_VANISH", "SD_TARAI_S", "SD_DAN_CHARGE", "SD_DAN_IMPACT", "SD_M_CUT_IN", "SD_SWORD1", "SD_T_CHANGE",
            "SD_SWORD2", "SD_SWORD3", "SD_MAGIC1", "SD_LASER1", "SD_SHOT1", "SD_BITE1", "SD_STING1", "SD_WATER1", "SD_WIND1",
            "SD_ROCK1", "SD_THUNDER1", "SD_SAINT1", "SD_DARK1", "SD_S_WAVE1", "SD_LIGHT1", "SD_SMOKE1", "SD_POISON1",
            "SD_SP_FIRE1", "SD_SP_BLAST1", "SD_SP_ICE1", "SD_SP_WATER1", "SD_SP_ROCK1", "SD_SP_WIND1", "SD_SP_TREE1",
            "SD_SP_FIRE2", "SD_SP_BLAST2", "SD_SP_ICE2", "SD_SP_WATER2", "SD_SP_ROCK2", "SD_SP_WIND2", "SD_SP_EARTH1",
            "SD_SP_THUNDER1", "SD_SP_BLAZE1", "SD_SP_SAINT1", "SD_SP_DARK1", "SD_SP_BLACK1", "SD_SP_METEO1",
            "SD_WALK1", "SD_RUN1", "SD_STEP1", "SD_DAN_B_ARRIVE2",
            "SD_ANGER1","SD_DAN_BOW","SD_DAN_BOW_SHOOT","SD_DAMAGE_FIRE2","SD_DAN_B_ICE","SD_GACYA_02B","SD_GACYA_BREAK_01",
            "SD_GACYA_SPIN_01","SD_GACYA_STEP_01","SD_GACYA_STEP_02",
            "SD_BLACK_VER3","SD_BLOCK1","SD_CHAIN1","SD_CHARGE1","SD_CRITICAL1","SD_CUT1","SD_DAN_B_ARRIVE1","SD_H_CURE1",
            "SD_H_DELAY1","SD_SHIELD1","SD_SP_POKE1","SD_SP_THUMP1","SD_SP_SPLASH1","SD_UNISON1","SD_MP_COMP1",
            "SD_H_GAUGE_UP1","SD_H_CARD_ACTIVATE1","SD_CMBO1","SD_T_RARE_APPEAR1","SD_YES2_S","SD_YES2_L","SD_MJ_PANISH1",
            "SD_RS_DAN_ACHIEVE1","SD_RS_GAUGE_UP1","SD_RS_LEVEL_UP1","SD_DAN_B_FIRE2","SD_GACYA_02_01","SD_GACYA_02_02",
            "SD_LOGIN_BONUS1", "SD_GET1","SD_SYNTH1",
            "SD_MP_EN_SHO1","SD_MP_EN_SHO2_S","SD_MP_EN_SHO2_B","SD_MP_EN_ESCAPE1","SD_MP_EN_DEATH1","SD_NYUGAKU1",
            "SD_SP_THUNDER2"
        };
            DropdownSfx.ClearOptions();
            List<string> sfxlist = new List<string>();
            // Option text is the exact label later passed to SoundPlayer.PlaySe, so the
            // upper-cased form is what playback looks up.
            for (int i = 0; i < SeList.Length; ++i)
                sfxlist.Add(SeList[i].ToUpper());
            DropdownSfx.AddOptions(sfxlist);
            // The first entry is selected, and idxSe also starts at 0, so CallSe plays that entry
            // before any selection is made.
            DropdownSfx.value = 0;
        }

        if (DropdownBgm) {
        // As with the SE list, each option's text is the name BgmValueChanged passes to
        // SoundPlayer.PlayBgm.
        string[] BgmList = {
        "BGM_DANJON01",
        "BGM_DANJON02",
        "BGM_FEVER",
        "BGM_KOUBAI",
        "BGM_RESULT",
        "BGM_SELECT",
        "BGM_STORY",
        "BGM_BOSS01",
        "BGM_BOSS02",
        "BGM_BOSS03",
        "BGM_K_NOMAL",
        "BGM_K_THINK",
        "BGM_K_COMICAL",
        "BGM_K_BRIGHT",
        "BGM_K_SILENT",
        "BGM_K_TENSION",
        "BGM_K_CRISIS",
        "BGM_K_XMAS",
        "BGM_K_SHOGATU",    
        "BGM_NAME",
        };
            DropdownBgm.ClearOptions();
            List<string> bgmlist = new List<string>();
            for (int i = 0; i < BgmList.Length; ++i)
                bgmlist.Add(BgmList[i].ToUpper());
            DropdownBgm.AddOptions(bgmlist);
            DropdownBgm.value = 0;
        }

// シーン名を追加
        if (DropdownScenes) {
            // Scene options come from .bytes files found at run time through System.IO. The
            // relative paths resolve against the process working directory, which in the Unity
            // editor is the project folder.
            string[] SceneHeader = {"B00", "B01", "B02", "B03", "B04", "B05", "B06", "B07", "B08",
                "G00", "G01", "G02", "G03", "G04", "G05", "G06", "G07", "G08", "G09", "G10", "G11", 
                "MAI", "SEA"
            };
            string[] SceneType = {"_INTRO", "_CARD_N1", "_CARD_N2", "_CARD_R1", "_CARD_R2", 
                "_CARD_SR1", "_CARD_SSR1", "_CARD_SSR2", "_CARD_UR3", "_CARD_UR4"
            };
            string[] SceneManySeason = {"MAIN_001_001", "MAIN_001_002", "MAIN_001_003", "MAIN_001_004", "MAIN_001_005",
                "MAIN_002_001", "MAIN_002_002", "MAIN_002_003", "MAIN_003_001", "MAIN_003_002", "MAIN_003_003", "MAIN_004_001",
                "MAIN_004_002", "MAIN_004_003", "MAIN_005_001", "MAIN_005_002", "MAIN_005_003", "MAIN_006_001", "MAIN_006_002",
                "MAIN_006_003", "MAIN_007_001", "MAIN_007_002", "MAIN_007_003", "MAIN_008_001", "MAIN_008_002", "MAIN_008_003",
                "MAIN_009_001", "MAIN_009_002", "MAIN_009_003", "MAIN_010_001", "MAIN_010_002", "MAIN_010_003",
                "MAIN_011_001", "MAIN_011_002", "MAIN_011_003", "MAIN_012_001", "MAIN_012_002", "MAIN_012_003", "MAIN_013_001",
                "MAIN_013_002", "MAIN_013_003", "MAIN_014_001", "MAIN_014_002", "MAIN_014_003",
                "MAIN_015_001", "MAIN_015_002", "MAIN_015_003", "MAIN_016_001", "MAIN_016_002", "MAIN_016_003", "MAIN_017_001",
                "MAIN_017_002", "MAIN_017_003", "MAIN_018_001", "MAIN_018_002", "MAIN_018_003", "MAIN_019_001", "MAIN_019_002",
                "MAIN_019_003", "MAIN_020_001", "MAIN_020_002", "MAIN_020_003", "MAIN_021_001", "MAIN_021_002", "MAIN_021_003",
                "MAIN_022_001", "MAIN_022_002", "MAIN_022_003",
                "MAIN_022_004"
            };
            string[] SceneSeasonType = {"180201_CARD_SR1", "180201_CARD_SSR1", "180201_CARD_SSR2",
                "180201_CARD_UR1", "180201_CARD_UR2"
            };
            DropdownScenes.ClearOptions();
            List<string> scenelist = new List<string>();
            for (int i = 0; i < SceneHeader.Length; ++i) {
                // There are three folder layouts. MAI walks MAIN_xxx_yyy folders under
                // StoryVoice/MAI, SEA walks folders under StoryVoice/SEASON, and every other
                // header walks header/header+type. For example, B04 with _INTRO gives
                // Assets/BundleDeferredDL/StoryVoice/B04/B04_INTRO.
                if (SceneHeader[i] == "MAI") {
                    for (int j = 0; j < SceneManySeason.Length; ++j) {
                        string file = "Assets/BundleDeferredDL/StoryVoice/" + SceneHeader[i] + "/" + SceneManySeason[j];
                        // The MAI and SEA folders must exist: unlike the per-header branch, there
                        // is no Directory.Exists check here, and Directory.GetFiles throws
                        // DirectoryNotFoundException for a missing folder, which ends Start before
                        // the later blocks run.
                        string[] _files = Directory.GetFiles(file, "*.bytes", SearchOption.AllDirectories);
                        // SetToConsole overwrites the single console text, so after the loop only
                        // the last scanned folder path stays visible.
                        SetToConsole(file);
                        // Only the file name without its extension is kept, so x/b04_intro.bytes
                        // becomes b04_intro. SceneValueChanged strips an extension again, which
                        // leaves names with no further dot unchanged.
                        foreach (var _file in _files)
                            scenelist.Add(Path.GetFileNameWithoutExtension(_file));
                    }
                } else if (SceneHeader[i] == "SEA") {
                    for (int j = 0; j < SceneSeasonType.Length; ++j) {
                        string file = "Assets/BundleDeferredDL/StoryVoice/SEASON/" + SceneSeasonType[j];
                        string[] _files = Directory.GetFiles(file, "*.bytes", SearchOption.AllDirectories);
                        SetToConsole(file);
                        foreach (var _file in _files)
                            scenelist.Add(Path.GetFileNameWithoutExtension(_file));
                    }
                } else {
                    for (int j = 0; j < SceneType.Length; ++j) {
                        string file = "Assets/BundleDeferredDL/StoryVoice/" + SceneHeader[i] + "/" + SceneHeader[i] + SceneType[j];
                        // Header and type pairs that have no folder are skipped, so a header does
                        // not need a folder for every card type.
                        if (Directory.Exists(file)) {
                            string[] _files = Directory.GetFiles(file, "*.bytes", SearchOption.AllDirectories);
                            SetToConsole(file);
                            foreach (var _file in _files)
                                scenelist.Add(Path.GetFileNameWithoutExtension(_file));
                        }
                    }
                }
            }
            // Options follow scan order: header order first, then type or season order, then the
            // order GetFiles returns within each folder.
            DropdownScenes.AddOptions(scenelist);
            DropdownScenes.value = 0;
        }

        // The voice dropdown starts empty and is filled only after a scene has loaded in
        // SceneValueChanging.
        if (DropdownVoices) {
            DropdownVoices.ClearOptions();
            DropdownVoices.value = 0;
        }

        // The labels show the raw slider values, but the stored volumes are truncated to int
        // before the multiplication by 10: a slider at 7.6 shows 7.6 and stores 70.
        SetToConsoleBgm(sliderBgm.value);
        SetToConsoleSfx(sliderSfx.value);
        VolBgm = (int)sliderBgm.value * 10;
        VolSfx = (int)sliderSfx.value * 10;
    }
//////////////////////////////////////////////////////////////////////
    private void Update()
    {
        // The voice level of the tracked voice is read every frame.
        int vl = SoundPlayer.GetVoiceLevel( VoiceTrackId );


        // Level 7 or more shows ren2, 1 to 6 shows ren1, and anything below 1 shows ren0. For
        // example, a level of 5 activates only ren1.
        if ( 7 <= vl )
        {
            // 口を開けている状態
            ren0.SetActive( false );
            ren1.SetActive( false );
            ren2.SetActive( true );
        }else if ( 1 <= vl )
        {
            // 口を閉じている状態
            ren0.SetActive( false );
            ren1.SetActive( true );
            ren2.SetActive( false );
        }else
        {
            // ※口パク判定に閾値が掛けられているので冗長している
            ren0.SetActive( true );
            ren1.SetActive( false );
            ren2.SetActive( false );

            // Status and loading messages are produced only while the level is below 1, so nothing
            // is written while the face is moving.
            USnd.AudioDefine.INSTANCE_STATUS st = SoundPlayer.GetStatus( VoiceTrackId );
            // Each case writes only when the status differs from old_stat, so a steady status is
            // logged once rather than every frame.
            switch( st )
            {
            case USnd.AudioDefine.INSTANCE_STATUS.STOP:        if(st!=old_stat){SetToConsole("IsPlay = STOP");        old_stat = st;} break;
            case USnd.AudioDefine.INSTANCE_STATUS.STOP_SOON:   if(st!=old_stat){SetToConsole("IsPlay = STOP_SOON");   old_stat = st;} break;
            case USnd.AudioDefine.INSTANCE_STATUS.PREPARE:     if(st!=old_stat){SetToConsole("IsPlay = PREPARE");     old_stat = st;} break;
            case USnd.AudioDefine.INSTANCE_STATUS.PLAY:        if(st!=old_stat){SetToConsole("IsPlay = PLAY");        old_stat = st;} break;
            case USnd.AudioDefine.INSTANCE_STATUS.PAUSE:       if(st!=old_stat){SetToConsole("IsPlay = PAUSE");       old_stat = st;} break;
            case USnd.AudioDefine.INSTANCE_STATUS.PAUSE_SOON:  if(st!=old_stat){SetToConsole("IsPlay = PAUSE_SOON");  old_stat = st;} break;
            }

            // The loading check asks only about SoundPlayer.CharaId.metis, and it rewrites the
            // console every frame with either Now Loading or a single space.
            if( SoundPlayer.IsVoiceLoading( SoundPlayer.CharaId.metis ) )
            {
                     SetToConsole("Now Loading");
            }
            else{ SetToConsole(" ");}
        }
    }
    /**
     * BGM演奏：Dropdown からのコールバック
     */
    public void BgmValueChanged(Dropdown dropdown)
    {
        SoundPlayer.StopAll();
        // The dropdown index is stored in idxBgm, which CallBgm also reads as a SoundPlayer.BgmId
        // value. Playback here goes by the option text instead.
        idxBgm = dropdown.value;
        string name = DropdownBgm.options[idxBgm].text;

        BgmTrackId = SoundPlayer.PlayBgm( name );
    }
    /**
     * Sound演奏：ボタンからのコールバック
     */
    public void CallBgm()
    {
        // Plays idxBgm cast to SoundPlayer.BgmId, then advances the cursor. It wraps to 0 only
        // when it has passed 4 and SoundPlayer.BgmError is -1. For example, starting at 4 the call
        // plays BgmId 4 and idxBgm becomes 5; it is reset to 0 if BgmError is -1 and otherwise
        // keeps counting up.
        BgmTrackId = SoundPlayer.PlayBgm( (SoundPlayer.BgmId)idxBgm );
        idxBgm++;
        if (idxBgm > 4 &&
            SoundPlayer.BgmError == -1 ) {
              idxBgm = 0;
        }
    }
    public void SliderBgmChangeVal(Slider BgmStat)
    {
        // The cast truncates the slider value, so 7.6 becomes 7, and that value is sent without
        // the multiplication by 10 that Start applies. All three volumes are sent together, so the
        // stored SE and voice values are resent as well.
        VolBgm = (int) BgmStat.value;
        SoundPlayer.SetAudioVolume(VolBgm, VolSfx, VolVce);
        SetToConsoleBgm( BgmStat.value );
    }
    public static void SetToConsoleBgm(float val)
    {
         // Shows the value as float.ToString renders it, such as 7 or 7.6.
         consoleBgm.GetComponent<Text>().text = val.ToString();
    }
    /**
     * SE演奏：ボタンからのコールバック
     */
    public void CallSe()
    {
        // idxSe is the index last set by the dropdown or the Inc and Dec buttons, and those
        // callers keep it within the option count.
        string label = DropdownSfx.options[idxSe].text;
        SfxTrackId = SoundPlayer.PlaySe( label );

        // INSTANCE_ID_ERROR marks a label that SoundPlayer could not play. The failure is reported
        // in the console, and SfxTrackId keeps the error id.
        if( SfxTrackId == USnd.AudioDefine.INSTANCE_ID_ERROR )
        {
            SetToConsole("Not Found " + label);
        }
    }

    public void SfxValueChanged(Dropdown dropdown)
    {
        // A dropdown change plays the chosen SE at once. The SE label then shows labelVolSfx, the
        // last slider value, not anything read from the dropdown.
        idxSe = dropdown.value;
        string label = DropdownSfx.options[idxSe].text;
        SfxTrackId = SoundPlayer.PlaySe( label );
        SetToConsoleSfx(labelVolSfx);
    }

    public void IncSfxValue()
    {
        // idxSe is clamped to the last option rather than wrapping: with n options, pressing at
        // n-1 leaves it at n-1.
        idxSe++;
        if ( idxSe >= DropdownSfx.options.Count )
            idxSe = DropdownSfx.options.Count - 1;
        // Setting DropdownSfx.value moves the visible selection. A Unity UI Dropdown raises its
        // value-changed event when the value actually changes, so any callback wired to it also
        // runs.
        DropdownSfx.value = idxSe;
        string label = DropdownSfx.options[idxSe].text;
        // The slider is set back to the stored labelVolSfx so the slider and its label match the
        // value last chosen.
        sliderSfx.value = labelVolSfx;
        SetToConsoleSfx(labelVolSfx);
    }

    public void DecSfxValue()
    {
        // Clamped at 0, mirroring the upper clamp in IncSfxValue.
        idxSe--;
        if ( idxSe < 0 )
            idxSe = 0;
        DropdownSfx.value = idxSe;
        string label = DropdownSfx.options[idxSe].text;
        sliderSfx.value = labelVolSfx;
        SetToConsoleSfx(labelVolSfx);
    }

    public void SliderSfxChangeVal(Slider SfxStat)
    {
        // Moving the SE slider records its value and replays the current SE, so each change can be
        // heard. No volume is sent to SoundPlayer here.
        string label = DropdownSfx.options[idxSe].text;
        labelVolSfx  = SfxStat.value;
            SfxTrackId       = SoundPlayer.PlaySe( label );
            SetToConsoleSfx(labelVolSfx);
    }

    public static void SetToConsoleSfx(float val)
    {
        // Same display rule as SetToConsoleBgm, applied to the SE label.
        consoleSfx.GetComponent<Text>().text = val.ToString();
    }
    /*
     * VOICE演奏：ボタンからのコールバック
     */
    public void CallVoice()
    {
        // Plays only when there is a dropdown, a chosen scene and an index inside the current
        // option list. The folder is built from the first three characters of the scene name:
        // scene B04_INTRO gives Sounds/StoryVoice/B04/B04_INTRO. A name shorter than three
        // characters makes Substring throw.
        if (DropdownVoices && SelectedScene != null && idxVoice < DropdownVoices.options.Count) {
            string folder = "Sounds/StoryVoice/" + SelectedScene.Substring(0,3) + "/" + SelectedScene;
            VoiceTrackId = SoundPlayer.PlayStoryVoice(folder, DropdownVoices.options[idxVoice].text);
            if (VoiceTrackId == USnd.AudioDefine.INSTANCE_ID_ERROR)
                SetToConsole("Not Found " + DropdownVoices.options[idxVoice].text);
        }
    }
    /// <summary>
    /// Clamped to the last option. With an empty list, Math.Max keeps the index at 0 instead of -1.
    /// </summary>
    public void IncVoiceValue()
    {
        idxVoice++;
        if ( idxVoice >= DropdownVoices.options.Count )
            idxVoice = Math.Max(0, DropdownVoices.options.Count - 1);
        DropdownVoices.value = idxVoice;
    }

    /// <summary>
    /// Clamped at 0. This lower bound does not depend on the option count.
    /// </summary>
    public void DecVoiceValue()
    {
        idxVoice--;
        if ( idxVoice < 0 )
            idxVoice = 0;
        DropdownVoices.value = idxVoice;
    }
////////////////////////////////////////////////////////////////////////////////


// 優先：停止相関
////////////////////////////////////////////////////////////////////////////////
    /**
     * STOP
     */
    public void Stop()
    {
        SoundPlayer.StopAll();
    }
////////////////////////////////////////////////////////////////////////////////

// 動作情報コンソール
////////////////////////////////////////////////////////////////////////////////
    public void f1()
    {
        SoundPlayer.PlayVoice( "VOM_B04_CHA_002" );
    }
    public void f2()
    {
        SoundPlayer.PlayVoice( "VOM_G04_CHA_001" );
    }


    /// <summary>
    /// Plays thList at the cursor and then advances it. The post-increment happens before the
    /// bounds check, so after the last of the 71 entries the cursor returns to 0 and the next call
    /// starts over.
    /// </summary>
    public void f3()
    {
        SoundPlayer.PlayVoice( thList[thVoice++] );
        if( thVoice >= thList.Length ) { thVoice=0; }
    }
    /// <summary>
    /// Same stepping as f3, over the 71 entries of maList using maVoice.
    /// </summary>
    public void f4()
    {
        SoundPlayer.PlayVoice( maList[maVoice++] );
        if( maVoice >= maList.Length ) { maVoice=0; }
    }

    /// <summary>
    /// Requests battle and menu voices for CharaId.thanders and CharaId.malariya. Update's loading
    /// check asks only about CharaId.metis.
    /// </summary>
    public void f5()
    {
        SoundPlayer.LoadBattleVoice( SoundPlayer.CharaId.thanders );
        SoundPlayer.LoadBattleVoice( SoundPlayer.CharaId.malariya );
        SoundPlayer.LoadMenuVoice( SoundPlayer.CharaId.thanders );
        SoundPlayer.LoadMenuVoice( SoundPlayer.CharaId.malariya );
    }

    /// <summary>
    /// Coroutine: waits for the loader to read the story, registers the story's bundle with
    /// SoundPlayer, then holds for 600 seconds. The using block disposes the loader only after that
    /// wait, so the loader stays alive for ten minutes after setup.
    /// </summary>
    private IEnumerator LoadAssetBundle(string story) {
        using (AbDeferredDLSetup loader = new AbDeferredDLSetup()) {
            yield return loader.CoRead(story);
            SoundPlayer.SetupAssetBundle( story );
            yield return new WaitForSeconds( 600.0f);
        }
    }
    /// <summary>
    /// The previous scene's story voices are removed first, then loading starts in a coroutine.
    /// StartCoroutine runs SceneValueChanging up to its first yield before returning. SelectedScene
    /// switches immediately, while the voice list is refilled only when loading completes.
    /// </summary>
    public void SceneValueChanged(Dropdown dropdown)
    {
        int value = dropdown.value;
        SoundPlayer.RemoveStoryVoices();
        // Extension stripping leaves the option text as it is unless the text contains a dot.
        string sceneName = Path.GetFileNameWithoutExtension(dropdown.options[value].text);
        StartCoroutine(SceneValueChanging(sceneName));
        SelectedScene = sceneName;
    }
    private IEnumerator SceneValueChanging(string sceneName) {
            // Scene names are lower-cased for loading, so B04_INTRO is requested as b04_intro.
            yield return SoundPlayer.CoLoadStorySounds(sceneName.ToLower());
            // After loading, the clip names registered under load id 1024 are read. Only labels
            // whose category setting is VOICE become options, so other categories in the same set
            // are left out.
            string[] voices = USnd.UsndManager.GetAudioClipNameLoadId(1024);

            DropdownVoices.ClearOptions();
            List<string> voicelist = new List<string>();
            for (int i = 0; i < voices.Length; ++i) {
                if (USnd.UsndManager.GetCategoryNameSettingOfLabel(voices[i]) == "VOICE") {
                    voicelist.Add(voices[i]);
                }
            }
            DropdownVoices.AddOptions(voicelist);
            // idxVoice is not reset here. CallVoice's range check keeps a stale index from reading
            // past a shorter list.
            DropdownVoices.value = 0;
            yield return null;        
    }
    public void VoiceValueChanged(Dropdown dropdown)
    {
        // Picking a voice plays it at once through CallVoice.
        idxVoice = dropdown.value;
        CallVoice();
    }
    public void AnimTest()
    {
        // Creates an empty object, named like the first face image, under Canvas, then deactivates
        // this script's object, which stops Update from running on it. ren0 still refers to the
        // object found in Start, not to this new one.
        GameObject leo_x_face = new GameObject("leo_x_face_blink3_hum");
        leo_x_face.transform.parent = GameObject.Find("Canvas").transform;
        this.gameObject.SetActive(false);                
    }
    public static void SetToConsole(string mess)
    {
         // Replaces the whole console text, so each call hides the previous message.
         consoleMes.GetComponent<Text>().text = mess;
    }
    public IEnumerator AssetBundleTest()
    {
        // This local fileList hides the static field of the same name within this method.
        string[] fileList = { "story001_001" };
        // clipList is refreshed with every clip name UsndManager returns, and a flag array of the
        // same length is created with every flag false.
        clipList = USnd.UsndManager.GetAudioClipNameAll();
        bool[] clipLoad = new bool[clipList.Length];
        for (int i = 0; i < clipList.Length; ++i) {
            clipLoad[i] = false;
        }
        int currentLoad = 0;
        long version = 0;
        version = File.GetLastWriteTime(fileList + "/xml.usnd").ToFileTime();
        using (AbDeferredDLSetup loader = new AbDeferredDLSetup()) {
            // Reads the listed bundles, then fetches each one from AssetBundleManager by its
            // StoryVoice path, for example Assets/BundleDeferredDL/StoryVoice/story001_001, and
            // keeps it in bundle and in soundABList.
            yield return loader.CoRead(fileList);
            for (int i = 0; i < fileList.Length; ++i) {
                bundle = AssetBundleManager.Get("Assets/BundleDeferredDL/StoryVoice/"+fileList[i]);
                soundABList.Add(bundle);
                if (currentLoad >= clipList.Length) {
                    break;
                }
            }
        }
        // Clips are attached to their labels after the using block has disposed the loader.
        USnd.UsndManager.SetAudioClipToLabelAll();
    }
    private string[] loadText(TextAsset text)
    {
        if (text != null) {
            // CRLF is turned into CR before splitting on CR, so both CRLF and CR-only texts split
            // into lines. A text that uses only LF comes back as a single element, and a trailing
            // line break yields a final empty string.
            string s = text.text.Replace("\r\n", "\r");
            return s.Split('\r');
        }
        return null;
    }
    private string[] loadText(string name)
    {
        // Same splitting as the TextAsset overload. Resources.Load returns null when no asset has
        // that name in a Resources folder, and the as cast gives null for a non-text asset; both
        // cases return null.
        TextAsset text = Resources.Load(name) as TextAsset;
        if (text != null) {
            string s = text.text.Replace("\r\n", "\r");
            return s.Split('\r');
        }
        return null;
    }
    private void setLoadLabelList()
    {
        // Old toggles are removed except index 0, which is the baseUI template and is reused.
        // SetParent(null) detaches each clone, and Destroy takes effect at the end of the frame.
        for (int i = 0; i < toggleList.Count; ++i) {
            if (i == 0)
                continue;
            toggleList[i].gameObject.transform.SetParent(null);
            Destroy(toggleList[i]);
        }
        toggleList.Clear();
        // Creates one toggle per non-empty label and skips empty entries, such as the one a
        // trailing line break leaves from loadText. The template is reused only when the first
        // label itself is non-empty.
        for (int i = 0; i < labelListName.Length; ++i) {
            if (labelListName[i] != string.Empty) {
                Toggle toggle = null;
                if (i == 0)
                    toggle = baseUI;
                else {
                    toggle = Instantiate(baseUI) as Toggle;
                    // Clones get the template's parent so they sit in the same layout.
                    toggle.gameObject.transform.SetParent(baseUI.gameObject.transform.parent);
                }
                Transform label = toggle.gameObject.transform.Find("Label");
                Text text = label.GetComponent<Text>();
                text.text = labelListName[i];
                RectTransform rect = toggle.GetComponent<RectTransform>();
                // SetParent keeps the world transform by default, which can change the local scale
                // under a scaled canvas. Resetting the scale to 1 makes clones match the template.
                rect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                toggleList.Add(toggle);
                // Every rebuilt toggle starts switched on.
                toggle.isOn = true;
            }
        }
    }
}
