using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using System.Diagnostics;

#if UNITY_IPHONE
#endif
using USnd;
using Debug = UnityEngine.Debug;

public class SoundPlayer : MonoBehaviour
{

    public AudioMixer audioMixer;
    public AudioSource[] asPlayVoices_;
    public List<AudioMixerSnapshot> snapshot;
    public int idxBgmCur = 0;
    public int idxSfxCur = 0;

// Number of simulus BGM Tracks
  private const int MaxBgmTracks = 4;
  private const int MaxSfxTracks = 4;
  
  // Identification numbers for loaded audio data. Please do not use other ones to avoid disasters.
  public const int LoadingBgm = 256;
  public const int LoadingSfx = 512;
  public const int LoadingVoice = 768;
  public const int LoadingStoryVoice = 1024;
  public const int LoadingStorySfx  = 1280;
  public const int LoadingBgmFromAB = 1536;
  public const int MenuLoadingVoice = 1792;
  public const int BattleLoadingVoice = 2048;
  private const float waitTime = 1f;
  private static string voiceRequiredPath = string.Empty;
  private static string voiceRequiredFile = string.Empty;
  public static bool isLoadAssetBundle = true;

  private static int InstanceIdVoice = 0;

// Master Volume value
  public static float MasterVolume = 0f;
  public static float MasterVolumeBgm = 0f;     // not used.
  public static float MasterVolumeHiSe = 0f;    // not used.
  public static float MasterVolumeSfx = 0f;     // not used.
  public static float MasterVolumeVoice = 0f;   // not used.
  
  // Volume value
  public static int VolBgm = 0;
  public static int VolSfx = 0;
  public static int VolVce = 0;
  
  // Singleton instance
  static SoundPlayer instance = null;

  // invalid Instance ID
    public static int BgmError = AudioDefine.INSTANCE_ID_ERROR;

  // instance ID
  public static int AssetBundleBgmTrackNumb = 0;

  // Table to manage AssetBundle per each
  private static Dictionary<string, AbDeferredSetup> m_abStoryDefferdDict = new Dictionary<string, AbDeferredSetup>();
    private static Dictionary<string, AbDeferredDLSetup> m_abStoryDefferdDlDict = new Dictionary<string, AbDeferredDLSetup>();
    private static Dictionary<string, int> m_seOverlapDict = new Dictionary<string, int>();
    private static Dictionary<string, AbDeferredSetup> m_abBgmDefferdDict = new Dictionary<string, AbDeferredSetup>();
    
  // Keeping the table of AssetBundle loaded per voice set
  private static Dictionary<string, AbDeferredSetup> m_abVoiceDefferdDict = new Dictionary<string, AbDeferredSetup>();

  // table for load flag of each character voice
  private static bool[] MenuloadingFlag = null;
  private static bool[] BattleloadingFlag = null;
  private static bool[] loadingFlag = null;

  // max number of voice
  public static int Pupils = 21;

  // se path
  private static string basePathSe = string.Empty;

  public static string[] SePathList = new[]
  {
    basePathSe + "SD_OK",
    basePathSe + "SD_YES1",
    basePathSe + "SD_YES2",
    basePathSe + "SD_NO1",
    basePathSe + "SD_NO2",
    basePathSe + "SD_MODE_SELECT",
    basePathSe + "SD_CHARA_EFFECT",
    basePathSe + "SD_SHEET_ENTER1",
    basePathSe + "SD_DAN_S_FIRE",
    basePathSe + "SD_DAN_S_HIT",
    basePathSe + "SD_JA_CURE",
    basePathSe + "SD_APPEAR1",
    basePathSe + "SD_TEACHER2",
    basePathSe + "SD_AD_GAUGE_UP2",
    basePathSe + "SD_BA_LOSE",
    basePathSe + "SD_BUTTON1",
    basePathSe + "SD_BUTTON2",
    basePathSe + "SD_CLEAR",
    basePathSe + "SD_COIN_GET",
    basePathSe + "SD_DAMAGE",
    basePathSe + "SD_DAN_B_SONG",
    basePathSe + "SD_DAN_FAIL",
    basePathSe + "SD_DAN_FANFARE",
    basePathSe + "SD_FEVER",
    basePathSe + "SD_GAME_COUNT1",
    basePathSe + "SD_HIT",
    basePathSe + "SD_MC_SKILL_F1",
    basePathSe + "SD_REEL",
    basePathSe + "SD_START",
    basePathSe + "SD_TAKARA",
    basePathSe + "SD_TEKI_TURN",
    basePathSe + "SD_THUNDER2",
    basePathSe + "SD_THUNDER3",
    basePathSe + "SD_TIMECOUNT1",
    basePathSe + "SD_DAN_S_OUT",
    basePathSe + "SD_TARAI_FALL",
    basePathSe + "SD_TARAI_HIT",
    basePathSe + "SD_TARAI_HIT2",
    basePathSe + "SD_ZIRIRI2",
  };

  public enum SeId
  {
    Ok = 0,
    Yes1,
    Yes2,
    No1,
    No2,
    ModeSelect,
    CharaEffect,
    SheetEnter1,
    DanSFire,
    DanSHit,
    JaCure,
    Apper1,
    Teacher2,
    AdGaugeUp2,
    BaLose,
    Button1,
    Button2,
    Clear,
    GetCoin,
    Damage,
    DAN_B_SONG,
    DanFail,
    DanFanfare,
    Fever,
    GameCount1,
    Hit,
    McSkillF1,
    Reel,
    Start,
    Takara,
    TekiTurn,
    Thunder2,
    Thunder3,
    TimeCount1,
    DAN_S_OUT,
    Tarai_fall,
    Tarai_hit,
    Tarai_hit2,
    Ziriri2
  };

  // bgm path
  private static string basePathBgm = string.Empty;

  private static string[] BgmPathList = new[]
  {
    basePathBgm + "BGM_NAME",
    basePathBgm + "BGM_SELECT",
    basePathBgm + "BGM_KOUBAI",
    basePathBgm + "BGM_STORY",
    basePathBgm + "BGM_DANJON01",
    basePathBgm + "BGM_FEVER",
    basePathBgm + "BGM_BOSS01",
    basePathBgm + "BGM_DANJON02",
    basePathBgm + "BGM_BOSS02",
    basePathBgm + "BGM_BOSS03",
    basePathBgm + "BGM_RESULT",
    basePathBgm + "BGM_K_NOMAL",
    basePathBgm + "BGM_K_THINK",
    basePathBgm + "BGM_K_COMICAL",
    basePathBgm + "BGM_K_BRIGHT",
    basePathBgm + "BGM_K_SILENT",
  };

  public enum BgmId
  {
    BGM_name = 0,
    BGM_select,
    BGM_koubai,
    BGM_story,
    BGM_danjon01,
    BGM_fever,
    BGM_boss01,
    BGM_danjon02,
    BGM_boss02,
    BGM_boss03,
    BGM_result,
    BGM_k_nomal,
    BGM_k_think,
    BGM_k_comical,
    BGM_k_bright,
    BGM_k_silent,
    Title = BGM_name,
    Fever = BGM_fever,
    Battle = BGM_boss03,
    Boss = BGM_boss02,
    Result = BGM_result,
  };

  private static float[] waveData_ = new float[1024];
  public static string[] LabelFileNameList = new[]
  {"B00", "B01", "B02", "B03", "B04", "B05", "B06", "B07", "B08",
   "G00", "G01", "G02", "G03", "G04", "G05", "G06", "G07", "G08", "G09", "G10", "G11", "MTS"};

  private static string[] CharaIdList = new[]
  {
    "VOM_B00_",
    "VOM_B01_",
    "VOM_B02_",
    "VOM_B03_",
    "VOM_B04_",
    "VOM_B05_",
    "VOM_B06_",
    "VOM_B07_",
    "VOM_B08_",
    "VOM_G00_",
    "VOM_G01_",
    "VOM_G02_",
    "VOM_G03_",
    "VOM_G04_",
    "VOM_G05_",
    "VOM_G06_",
    "VOM_G07_",
    "VOM_G08_",
    "VOM_G09_",
    "VOM_G10_",
    "VOM_G11_",
    "VOM_MTS_",
  };

  private static string[] NumberList = new string[]
  {
    "ACT_001",
    "ACT_002",
    "ACT_003",
    "ACT_004",
    "ACT_005",
    "ACT_006",
    "ACT_007",
    "ACT_008",
    "BTL_001",
    "BTL_002",
    "BTL_003",
    "BTL_004",
    "BTL_005",
    "BTL_006",
    "BTL_007",
    "BTL_008",
    "BTL_009",
    "BTL_010",
    "BTL_011",
    "BTL_012",
    "BTL_013",
    "BTL_014",
    "BTL_015",
    "BTL_016",
    "BTL_017",
    "BTL_018",
    "BTL_019",
    "BTL_020",
    "BTL_021",
    "BTL_022",
    "BTL_023",
    "CHA_001",
    "CHA_002",
    "CHA_003",
    "CHA_004",
    "CHA_005",
    "CHA_006",
    "CHA_007",
    "CHA_008",
    "CHA_009",
    "CHA_010",
    "CHA_011",
    "CHA_012",
    "CHA_013",
    "CHA_014",
    "CHA_015",
    "CHA_016",
    "CHA_017",
    "CHA_018",
    "CHA_019",
    "CHA_020",
    "CHA_021",
    "CHA_022",
    "CHA_023",
    "CHA_024",
    "CHA_025",
    "CHA_026",
    "CHA_027",
    "CHA_028",
    "CHA_029",
    "CHA_030",
    "CHA_031",
    "CHA_032",
    "CHA_033",
    "CHA_034",
    "CHA_035",
    "CHA_036",
    "CHA_037",
    "CHA_038",
    "CHA_039",
    "CHA_040",
    "CHA_041",
    "CHA_042",
    "CHA_043",
    "CHA_044",
    "CHA_045",
    "CHA_046",
    "CHA_047",
    "CHA_048",
    "CHA_049",
    "CHA_050",
    "CHA_051",
    "CHA_052",
    "CHA_053",
    "CHA_054",
    "CHA_055",
    "CHA_056",
    "QUZ_001",
    "QUZ_002",
    "QUZ_003",
    "QUZ_004",
    "QUZ_005",
    "QUZ_006",
    "QUZ_007",
    "QUZ_008",
    "QUZ_009",
    "QUZ_010",
    "QUZ_011",
    "QUZ_012",
    "QUZ_013",
    "QUZ_014",
    "QUZ_015",
    "QUZ_016",
    "QUZ_017",
    "QUZ_018",
    "QUZ_019",
    "QUZ_020",
    "QUZ_021",
    "QUZ_022",
    "QUZ_023",
    "QUZ_024",
    "QUZ_025",
    "QUZ_026",
  };

  public enum VoiceId
  {
    _000 = 0,
    _001,
    _002,
    _003,
    _004,
    _005,
    _006,
    _007,
    _008,
    _009,
    _010,
    _011,
    _012,
    _013,
    _014,
    _015,
    _016,
    _017,
    _018,
    _019,
    _020,
    _021,
    _022,
    _023,
    _024,
    _025,
    _026,
    _027,
    _028,
    _029,
    _030,
    _031,
    _032,
    _033,
    _034,
    _035,
    _036,
    _037,
    _038,
    _039,
    _040,
    _041,
    _042,
    _043,
    _044,
    _045,
    _046,
    _047,
    _048,
    _049,
    _050,
    _051,
    _052,
    _053,
    _054,
    _055,
    _056,
    _057,
    _058,
    _059,
    _060,
    _061,
    _062,
    _063,
    _064,
    _065,
    _066,
    _067,
    _068,
    _069,
    _070,
    _071,
    _072,
    _073,
    _074,
    _075,
    _076,
    _077,
    _078,
    _079,
    _080,
    _081,
    _082,
    _083,
    _084,
    _085,
    _086,
    _087,
    _088,
    _089,
    _090,
    _091,
    _092,
    _093,
    _094,
    _095,
    _096,
  };

   
  public enum CharaId
  {
    leon = 0,
    serious,
    kaile,
    lask,
    thanders,
    taiga,
    yu,
    hald,
    rick,
    ruquia,
    shalon,
    clala,
    aloe,
    malariya,
    yuri,
    yang,
    riel,
    aiko,
    media,
    myu,
    maya,
    metis,
    max_characters,
  };

  public enum PlayerId
  {
    Player0 = 0,
    Player1,
    Player2,
    Player3,
    EnemyPlayer0,
    EnemyPlayer1,
    EnemyPlayer2,
    EnemyPlayer3,
    MaxPlayers,
   };
    
  public Hashtable seTable = new Hashtable();
    
    //외부파일 방식
    public static CsvAssetData.CsvDataList ABvoices;
    
    // Singleton accessor
    public static SoundPlayer GetInstance()
  {
    return instance;
  }
    
    // Initialize load flags
  void Start()
  {
    MenuloadingFlag = new bool[(int)CharaId.max_characters];
    BattleloadingFlag = new bool[(int)CharaId.max_characters];
    loadingFlag = new bool[(int)CharaId.max_characters];

    for ( int idx = 0; idx < (int)CharaId.max_characters; ++idx )
    {
      MenuloadingFlag[idx] = false;
      BattleloadingFlag[idx] = false;
      loadingFlag[idx] = false;
    }
  }

  void OnEnable()
  {
    instance = this;
    isLoadAssetBundle = true;
    UsndManager.Initialize();

    loadTableInfo();
  }

  /// <summary>  サウンド部分構築 </summary>
  public static void SoundInit()
  {
  }

  /// <summary>  初期化 </summary>
  public static void Init()
  {
    UsndManager.Initialize();

    loadTableInfo();

    QmaSettingFile set = QmaSettingFile.GetInstance();

    VolBgm = set.sound_bgm_volume;
    VolSfx = set.sound_se_volume;
    VolVce = set.sound_voice_volume;

    SetMasterVolme(5, 5, 10);
    SetAudioVolume(VolBgm, VolSfx, VolVce);
  }

  private static void loadTableInfo()
  {
    int category_id = 0;
    TextAsset text_asset = Resources.Load("Sounds/MasterSettings") as TextAsset;
    byte[] raw_data = text_asset.bytes;
    if (!UsndManager.LoadBinaryTable(raw_data))
    {
      Log("Failed to load binary table 'MasterSettings'");
    }

    text_asset = Resources.Load("Sounds/CatSettings") as TextAsset;
    raw_data = text_asset.bytes;
    if (!UsndManager.LoadBinaryTable(raw_data))
    {
      Log("Failed to load binary table 'CategorySettings'");
    }

    text_asset = Resources.Load("Sounds/BgmLabel") as TextAsset;
    raw_data = text_asset.bytes;
    category_id = LoadingBgm;
    if (!UsndManager.LoadBinaryTable(raw_data, category_id))
    {
      Log("Failed to load binary table 'BgmLabelSettings'");
    }

    if (System.IO.File.Exists(Application.dataPath + "/bytes/SfxLabel.bytes"))
    {
      raw_data = System.IO.File.ReadAllBytes(Application.dataPath + "/bytes/SfxLabel.bytes");
    }
    else
    {
      text_asset = Resources.Load("Sounds/SfxLabel") as TextAsset;
      raw_data = text_asset.bytes;
    }
    category_id = LoadingSfx;
    if (!UsndManager.LoadBinaryTable(raw_data, category_id))
    {
      Log("Failed to load binary table 'SfxLabel'");
    }

    text_asset = Resources.Load("Sounds/MTS_OP/METIS_OP") as TextAsset;
    raw_data = text_asset.bytes;
    category_id = LoadingVoice;
    if (!UsndManager.LoadBinaryTable(raw_data, category_id))
    {
      Log("Failed to load binary table 'METIS_OP'");
    }

    AudioClip[] load_sfx_array = Resources.LoadAll<AudioClip>("Sounds/SE");
    if (load_sfx_array == null)
    {
      Log("Failed to Load Sfx of audio clip");
    }
    UsndManager.AddAudioClip(load_sfx_array);

    AudioClip[] load_bgm_array = Resources.LoadAll<AudioClip>("Sounds/BGM");
    if (load_bgm_array == null)
    {
      Log("Failed to Load Bgm of audio clip");
    }
    UsndManager.AddAudioClip(load_bgm_array);

    AudioClip[] load_metis_array = Resources.LoadAll<AudioClip>("Sounds/MTS_OP");
    if (load_metis_array == null)
    {
      Log("Failed to Load Metis of audio clip");
    }
    UsndManager.AddAudioClip(load_metis_array);

    UsndManager.SetAudioClipToLabelAll();

  }

  private static string[] loadText(TextAsset text)
  {
    if (text != null)
    {
      var txt = text.text.Replace("\r\n", "\r");
      return txt.Split(new[] { '\r' });
    }
    return null;
  }
  private static string[] loadText(string name)
  {
    TextAsset text = Resources.Load(name) as TextAsset;
    if (text != null)
    {
      var txt = text.text.Replace("\r\n", "\r");
      return txt.Split(new[] { '\r' });
    }
    return null;
  }

    void OnApplicationPause( bool pauseStatus ) {}

  /// <summary>  再生中のサウンドを停止する（フェードは無し） </summary>
  public static void StopAll()
  {
    UsndManager.StopAll(0f);
    Log("Stop All -> called.");
  }

  public static void FadeoutBgmWithStop(double fadeSec, int track)
  {
    UsndManager.StopCategory("BGM", (float)fadeSec);
  }

  public static void FadeOutBgmWithPause(double fadeSec, int track)
  {
    UsndManager.OnPauseCategory("BGM", (float)fadeSec);
  }
    
  public static void FadeInBgmWithUnpause(double fadeSec, int track)
  {
    UsndManager.OffPauseCategory("BGM", (float)fadeSec);
  }
    
  public static bool IsPlay(string fileName)
  {
    return UsndManager.IsPlayingLabel(fileName);
  }
    
  public static bool IsPlay(int id)
  {
    AudioDefine.INSTANCE_STATUS status = UsndManager.GetInstanceStatus(id);
    if (status == AudioDefine.INSTANCE_STATUS.PLAY)
    {
      return true;
    }
    return false;
  }

  public static AudioDefine.INSTANCE_STATUS GetStatus( int track )
  {
    return UsndManager.GetInstanceStatus(track);
  }

  public static void SetMasterVolme(int bgm, int sfx, int voice)
  {
    UsndManager.SetMasterVolume("BGM", GetIndeedVol(bgm));
    UsndManager.SetMasterVolume("SFX", GetIndeedVol(sfx));
    UsndManager.SetMasterVolume("VOICE", GetIndeedVol(voice));
    Log("Master BGM " + GetIndeedVol(bgm) + " (" + UsndManager.GetMasterVolume("BGM") +   ")  / "
    + "SFX " + GetIndeedVol(sfx) + " (" + UsndManager.GetMasterVolume("SFX") +   ")  / "
    + "VOICE " + GetIndeedVol(voice) + " ("+ UsndManager.GetMasterVolume("VOICE") +") " );
  }

  public static void SetAudioVolume(int bgm, int sfx, int voice)
  {
    UsndManager.SetCategoryVolume("BGM", GetIndeedVol(bgm), -1f);
    UsndManager.SetCategoryVolume("SFX", GetIndeedVol(sfx), 0f);
    UsndManager.SetCategoryVolume("VOICE", GetIndeedVol(voice), 0f);
  }

  public static void SetVolBgm( int val )
  {
    instance.StartCoroutine( SetVolCoBgm( val ) );
  }
  public static void SetVolSfx( int val )
  {
    instance.StartCoroutine( SetVolCoSfx( val ) );
  }
  public static void SetVolVoice( int val )
  {
    instance.StartCoroutine( SetVolCoVoice( val ) );
  }


  private static IEnumerator SetVolCoBgm( int val )
  {
      UsndManager.SetCategoryVolume("BGM", GetIndeedVol(val), 0f);
      yield return new WaitForSeconds(waitTime);    //wait 1 sec
    Log("Category BGM " + GetIndeedVol(val) + " (" + UsndManager.GetCategoryVolume("BGM") +   ")  #" + val);
  }

  private static IEnumerator SetVolCoSfx( int val )
  {
      UsndManager.SetCategoryVolume("SFX", GetIndeedVol(val), 0f);
      yield return new WaitForSeconds(waitTime);    //wait 1 sec
    Log("Category SFX " + GetIndeedVol(val) + " (" + UsndManager.GetCategoryVolume("SFX") +   ")  #" + val);
  }

  private static IEnumerator SetVolCoVoice( int val )
  {
      UsndManager.SetCategoryVolume("VOICE", GetIndeedVol(val), 0f);
      yield return new WaitForSeconds(waitTime);    //wait 1 sec
    Log("Category VOICE " + GetIndeedVol(val) + " ("+ UsndManager.GetCategoryVolume("VOICE") +")  #" + val);
  }

  public static float GetIndeedVol( int ival )
  {
    float res;

    switch( ival )
    {
      case 10:
        res = 1.0f;
        break;
      case 9:
        res = 0.9f;
        break;
      case 8:
        res = 0.8f;
        break;
      case 7:
        res = 0.7f;
        break;
      case 6:
        res = 0.6f;
        break;
      case 5:
        res = 0.5f;
        break;
      case 4:
        res = 0.4f;
        break;
      case 3:
        res = 0.3f;
        break;
      case 2:
        res = 0.2f;
        break;
      case 1:
        res = 0.1f;
        break;
      case 0:
        res = 0.0f;
        break;
      default:
        res = 0.8f;
        break;
    }
    return res;
  }

  void Update()
  {
    if(voiceRequiredFile != string.Empty)
    {
      if (isLoadAssetBundle)
      {
        PlayVoiceFromAssetBundle(voiceRequiredFile);
      }
      else
      {
        PlayVoiceFromResource(voiceRequiredFile);
      }
    }
    // Clear overlap se
    m_seOverlapDict.Clear();
  }

  public static int GetVoiceLevel( int id )
  {
    if(UsndManager.GetSpectrumData(id, waveData_, 0))
    {
      var sumSq = (float)waveData_.Select(x => x*x).Sum()/ waveData_.Length;
      return (int)(sumSq * 1000000);
    }

    return 0;
    }

  public static int PlaySe( SeId id )
  {
    int instance_id = UsndManager.Play(SePathList[(int)id]);
    if (instance_id == AudioDefine.INSTANCE_ID_ERROR)
    {
      Log(SePathList[(int)id]+" is not found!");
    }
    return instance_id;
  }

    public static int PlaySe(string symbol)
  {
      int instance_id = 0;

      instance_id = UsndManager.Play(symbol.Trim());
      if (instance_id == AudioDefine.INSTANCE_ID_ERROR)
      {
          Log(symbol + " is not found!");
      }
      return instance_id;
  }

    public static int PlaySeOverlap(string symbol)
  {
      if(m_seOverlapDict.ContainsKey(symbol))
      {
          return m_seOverlapDict[symbol];
      }

      int instance_id = 0;

      instance_id = UsndManager.Play(symbol);
      if (instance_id == AudioDefine.INSTANCE_ID_ERROR)
      {
          Log(symbol + " is not found!");
      }
      
      m_seOverlapDict.Add(symbol, instance_id);

      return instance_id;

  }
    
  /// <summary>  再生中の効果音をすべて止める </summary>
  public static void StopSeAll()
  {
    UsndManager.StopCategory("SFX", 0f);
  }

  public static void StopSe( int track, float fadeSec )
  {
    UsndManager.Stop(track, fadeSec);
  }

  public static void StopSe( string fileName, float fadeSec )
  {
    UsndManager.StopLabel(fileName, fadeSec);
  }
    
  public static string GetBgmLabel( BgmId id )
  {
    return BgmPathList[(int)id];
  }
    
  public static int PlayBgm(BgmId id)
  {
      string path = GetBgmLabel(id);

      int instance_id = UsndManager.Play(path);
      if (instance_id == AudioDefine.INSTANCE_ID_ERROR)
      {
          Log(path + " is not found!");
      }
      return instance_id;

  }
    
  public static int PlayBgm(string symbol)
  {
      int instance_id = AudioDefine.INSTANCE_ID_ERROR;

      if (symbol == "BGM_NAME")           //BGM_NAME は強引
      {
          instance_id = UsndManager.Play(symbol);
          if (instance_id == AudioDefine.INSTANCE_ID_ERROR)
          {
              Log(symbol + " is not found!");
          }
      }
      else if (!IsItLoaded(symbol))       //ロードされていない
      {
          instance.StartCoroutine(
              PartiallyLoadBgmFromAssetBundle(symbol.ToLower(), symbol));
          Log(symbol + "  couldn't get instance ID");
          instance_id = AudioDefine.INSTANCE_ID_ERROR;
      }
      else                                //ロード済み
      {
          instance_id = UsndManager.Play(symbol);
          Log(symbol + "  instance ID is " + instance_id + " /already loaded.");
      }

      return instance_id;

  }

  //Get audio clip of bgm
  public static string[] GetBgmClip(int id)
  {
    return UsndManager.GetAudioClipNameLoadId(id);
  }

  public static bool LoadMenuVoice(CharaId actor)
  {
    string abname = LabelFileNameList[(int)actor].ToLower() + "_menu";
    string fname = LabelFileNameList[(int)actor];
    string inGameVoiceDir = "Assets/BundleDeferred/inGameVoice/" + abname;
    string inGameVoiceFullPath = inGameVoiceDir + "/" + LabelFileNameList[(int)actor] + "_menu.bytes";

    MenuloadingFlag[(int)actor] = true;

    instance.StartCoroutine(LoadVoiceDeferred(
      abname,
      inGameVoiceDir,
      fname,
      inGameVoiceFullPath,
      actor,
      SoundPlayer.MenuLoadingVoice));

    return true;
  }

  public static bool LoadBattleVoice(CharaId actor)
  {
    string abname = LabelFileNameList[(int)actor].ToLower() + "_battle";
    string fname = LabelFileNameList[(int)actor];
    string inGameVoiceDir = "Assets/BundleDeferred/inGameVoice/" + abname;
    string inGameVoiceFullPath = inGameVoiceDir + "/" + LabelFileNameList[(int)actor] + "_battle.bytes";

    BattleloadingFlag[(int)actor] = true;

    instance.StartCoroutine(LoadVoiceDeferred(
      abname,
      inGameVoiceDir,
      fname,
      inGameVoiceFullPath,
      actor,
      SoundPlayer.BattleLoadingVoice));

    return true;
  }

  public static bool LoadVoice( CharaId actor )
  {
    string abname = LabelFileNameList[(int)actor].ToLower();
    string fname = LabelFileNameList[(int)actor];
    string inGameVoiceDir = "Assets/BundleDeferred/inGameVoice/" + abname ;
    string inGameVoiceFullPath = inGameVoiceDir + "/" + LabelFileNameList[(int)actor] + ".bytes";

    loadingFlag[(int)actor] = true;

    instance.StartCoroutine( LoadVoiceDeferred( 
        abname,
        inGameVoiceDir,
        fname, 
        inGameVoiceFullPath, 
        actor, 
        SoundPlayer.LoadingVoice));
    
    return true;
  }

  public static bool LoadMetisVoice()
  {
    string abname = "mts_sys";
    string fname = "MTS_SYS";
    string inGameVoiceDir = "Assets/BundleDeferred/inGameVoice/" + "MTS_SYS";
    string inGameVoiceFullPath = inGameVoiceDir + "/" + "MTS_SYS" + ".bytes";

    CharaId actor = CharaId.metis;

    loadingFlag[(int)actor] = true;

    instance.StartCoroutine( LoadVoiceDeferred( 
        abname,
        inGameVoiceDir,
        fname, 
        inGameVoiceFullPath, 
        actor, 
        SoundPlayer.LoadingVoice));
    
    return true;
  }

  public static bool IsMenuVoiceLoading(CharaId actor)
  {
    if( (int)actor >= (int)CharaId.max_characters )
    {
      return false;
    }
    return MenuloadingFlag[(int)actor];
  }

  public static bool IsBattleVoiceLoading(CharaId actor)
  {
    if( (int)actor >= (int)CharaId.max_characters )
    {
      return false;
    }
    return BattleloadingFlag[(int)actor];
  }

  public static bool IsVoiceLoading( CharaId actor )
  {
    if( (int)actor >= (int)CharaId.max_characters )
    {
      return false;
    }
    return loadingFlag[(int)actor];
  }

  public static bool RemoveMenuVoice(CharaId actor)
  {
    bool result = true;

    UsndManager.RemoveLabelLoadId(MenuLoadingVoice + (int)actor);
    string[] labels = UsndManager.GetAudioClipNameLoadId(MenuLoadingVoice + (int)actor);

    string key = LabelFileNameList[(int)actor].ToLower() + "_menu";
    if (m_abVoiceDefferdDict.ContainsKey(key))
    {
      m_abVoiceDefferdDict[key].Dispose();
      m_abVoiceDefferdDict.Remove(key);
    }

    return result;
  }

  public static bool RemoveBattleVoice(CharaId actor)
  {
    bool result = true;

    UsndManager.RemoveLabelLoadId(BattleLoadingVoice + (int)actor);
    string[] labels = UsndManager.GetAudioClipNameLoadId(BattleLoadingVoice + (int)actor);

    string key = LabelFileNameList[(int)actor].ToLower() + "_battle";
    if (m_abVoiceDefferdDict.ContainsKey(key))
    {
      m_abVoiceDefferdDict[key].Dispose();
      m_abVoiceDefferdDict.Remove(key);
    }

    return result;
  }

  public static bool RemoveVoice(CharaId actor)
  {
    bool result = true;

    UsndManager.RemoveLabelLoadId(LoadingVoice + (int)actor);
    string[] labels = UsndManager.GetAudioClipNameLoadId(LoadingVoice + (int)actor);

    string key;
    if (actor == CharaId.metis)
    {
      key = "mts_sys";
    }
    else
    {
      key = LabelFileNameList[(int)actor].ToLower();
    }
    
    if (m_abVoiceDefferdDict.ContainsKey(key))
    {
      m_abVoiceDefferdDict[key].Dispose();
      m_abVoiceDefferdDict.Remove(key);
    }

    return result;
  }

  public static bool RemoveVoices()
  {
    bool result = true;

    // check
    UsndManager.RemoveLabelLoadId(MenuLoadingVoice);
    string[] labels = UsndManager.GetAudioClipNameLoadId(MenuLoadingVoice);

    if (labels != null && labels.Length > 0)
    {
      result = false;
    }

    UsndManager.RemoveLabelLoadId(BattleLoadingVoice);
    labels = UsndManager.GetAudioClipNameLoadId(BattleLoadingVoice);

    if ((labels != null) && (labels.Length > 0))
    {
      result = false;
    }

    UsndManager.RemoveLabelLoadId(LoadingVoice);
    labels = UsndManager.GetAudioClipNameLoadId(LoadingVoice);

    if ((labels != null) && (labels.Length > 0))
    {
      result = false;
    }

    foreach (var wk in m_abVoiceDefferdDict)
    {
      wk.Value.Dispose();
    }
    m_abVoiceDefferdDict.Clear();
    

    return result;
  }

    //イベントボイス

    
  public static int PlayStoryVoice(string path, string label)
  {
    int instance_id = -1;

    instance_id = UsndManager.Play(label);
    if(instance_id == AudioDefine.INSTANCE_ID_ERROR)
    {
      Log("Error Usnd " + label);
    }

    return instance_id;
  }

  public static bool IsItContain(string label)
  {
    bool flag = false;

    string[] load_name = UsndManager.GetLabelNameList();
    for (int i = 0; i < load_name.Length; ++i )
    {
      if ( load_name[i] == label.Trim() )
      {
        flag = true;
      }
    }
    if (!flag)
    {
      Log("not found " + label);
    }

    return flag;
  }

  public static bool StopStoryVoice(int id)
  {
    UsndManager.Stop(id, 0f);

    if(UsndManager.GetInstanceStatus(id) == AudioDefine.INSTANCE_STATUS.STOP)
    {
      return true;
    }
    return false;
  }

  public static bool StopStoryVoice(string label)
  {
    UsndManager.StopLabel(label, 0f);
    return UsndManager.IsPlayingLabel(label);
  }

  public static void StopAllVoices()
  {
    UsndManager.StopCategory("VOICE", -1);
  }

  public static bool RemoveStoryVoice(string label)
  {
    UsndManager.RemoveAudioClip(label);
    return true;
  }

  public static bool RemoveStoryVoices()
  {
    bool result = true;

    UsndManager.RemoveLabelLoadId(LoadingStoryVoice);
    string[] labels = UsndManager.GetAudioClipNameLoadId(LoadingStoryVoice);
    if (labels.Length > 0)
    {
      result = false;
    }

    return result;
  }

  public static int PlayVoice( PlayerId Pid, string fileName )
  {
    Log("PlayVoice(Pid(" + Pid.ToString() + "), fileName(" + fileName + "))");
    InstanceIdVoice = UsndManager.Play(fileName);
    if (InstanceIdVoice == AudioDefine.INSTANCE_ID_ERROR)
    {
      Log(fileName + " is not loaded!");
    }
    return InstanceIdVoice;
  }

  public static int PlayVoice(string pathName, string fileName)
  {
    string waveFile = pathName + "/" + fileName + ".wav";
    string oggFile = pathName + "/" + fileName + ".ogg";

    Log("PlayVoice(pathName(" + pathName + "), fileName(" + fileName + "))");

    if (isLoadAssetBundle)
    {
      if (AbUtil.ContainsTag("sounds", waveFile))
      {
        voiceRequiredPath = pathName;
        voiceRequiredFile = fileName;
        return -1;
      }
      else if (AbUtil.ContainsTag("sounds", oggFile))
      {
        voiceRequiredPath = pathName;
        voiceRequiredFile = fileName;
        return -1;
      }
    }
    else
    {
      ResetVoiceQueue();
      InstanceIdVoice = UsndManager.Play(fileName);
      Log(UsndManager.GetLabelVolume(fileName) + " / " + UsndManager.GetInstanceCalcVolume(InstanceIdVoice));
    }
    return InstanceIdVoice;
  }

  public static void PlayVoiceFromResource(string fileName)
  {
    ResetVoiceQueue();
    UsndManager.PlayInstance(InstanceIdVoice);
  }

  public static void PlayVoice(AudioClip audioClip)
  {
    Log("PlayVoice(Audioclip) is not avairable now.");
  }

  public static int PlayVoice(CharaId Cid, string fileName)
  {
    if (Cid == CharaId.metis)
    {
      Log("Metis は特殊なのでこの方法では呼べません。 CharaId をはずしてください。");
      return AudioDefine.INSTANCE_ID_ERROR;
    }

    //	再生ボイスを確認してストップ
    CheckSameCharacter(Cid);

    string filenameFull = CharaIdList[(int)Cid] + fileName.Trim();
    InstanceIdVoice = UsndManager.Play(filenameFull);
    if (InstanceIdVoice == AudioDefine.INSTANCE_ID_ERROR)
    {
      Log(filenameFull +" is not found!");
      return AudioDefine.INSTANCE_ID_ERROR;
    }

    return InstanceIdVoice;
  }

  public static int PlayVoice(string fileName)
  {
    Log("PlayVoice(fileName(" + fileName + "))");

    // 再生中のキャラボイスを止める
    UsndManager.StopCategory("VOICE", -1);

    InstanceIdVoice = UsndManager.Play(fileName.Trim());
    if (InstanceIdVoice == AudioDefine.INSTANCE_ID_ERROR)
    {
      Log(fileName +" is not found!");
      return AudioDefine.INSTANCE_ID_ERROR;
    }

    return InstanceIdVoice;

    }

  private static bool CheckSameCharacter(CharaId Cid)
  {
    if ((int)Cid < 0 || (int)Cid >= (int)CharaId.max_characters)
    {
      Log("Illegal CharaId");
      return false;
    }
    
    //イベントボイスを全部止める
      string[] labels = UsndManager.GetAudioClipNameLoadId(
                   LoadingVoice + (int)Cid);
      if (labels != null)
      {
          for (int i = 0; i < labels.Length; ++i)
          {
              UsndManager.StopLabel(labels[i]);
          }
      }
    
    labels = UsndManager.GetAudioClipNameLoadId(
                   MenuLoadingVoice + (int)Cid);
    if (labels != null)
    {
      for (int i = 0; i < labels.Length;++i)
      {
        UsndManager.StopLabel(labels[i]);
      }
    }
    
    labels = UsndManager.GetAudioClipNameLoadId(
                   BattleLoadingVoice + (int)Cid);
    if (labels != null)
    {
      for (int i = 0; i < labels.Length;++i)
      {
        UsndManager.StopLabel(labels[i]);
      }
    }

    return true;

  }

    public static int SetupAssetBundle(string story)
    {
        string abname;
        string dir;
        string fullPath;
        if (story.Substring(0, 3) == "mai")
        {
            abname = story;
            dir = "Assets/BundleDeferredDL/StoryVoice/MAI/" + story.ToUpper();
            fullPath = dir + "/" + story.ToUpper() + ".bytes";
            Log("AssetBundle is '" + abname + "' " + fullPath);
        }
        else if (story.Substring(0, 3) == "180")
        {
            abname = story;
            dir = "Assets/BundleDeferredDL/StoryVoice/SEASON/" + story.ToUpper();
            fullPath = dir + "/" + story.ToUpper() + ".bytes";
            Log("AssetBundle is '" + abname + "' " + fullPath);
        }
        else
        {
            abname = story;
            dir = "Assets/BundleDeferredDL/StoryVoice/" + story.ToUpper().Substring(0, 3) + "/" + story.ToUpper();
            fullPath = dir + "/" + story.ToUpper() + ".bytes";
            Log("AssetBundle is '" + abname + "' " + fullPath);
        }

        if (AssetBundleManager.ContainsResource(abname, fullPath))
        {
            Log("bundle(" + abname + ") is contains.");

            instance.StartCoroutine(SettingAssetBundle(abname, dir, fullPath));
            instance.StartCoroutine(LoadSfxDeferred(abname));
        }
        else
        {
            Log("bundle(" + fullPath + ") is not contains.");
        }
        return 0;
    }

    public static IEnumerator CoLoadStorySounds(string story)
    {
        string dir;
        string fullPath;
        //Setup asset bundle

        if (story.Substring(0, 3) == "mai")
        {
            dir = "Assets/BundleDeferredDL/StoryVoice/MAI/" + story.ToUpper();
            fullPath = dir + "/" + story.ToUpper() + ".bytes";
        }
        else if (story.Substring(0, 3) == "180")
        {
            dir = "Assets/BundleDeferredDL/StoryVoice/SEASON/" + story.ToUpper();
            fullPath = dir + "/" + story.ToUpper() + ".bytes";
        }
        else
        {
            dir = "Assets/BundleDeferredDL/StoryVoice/" + story.ToUpper().Substring(0, 3) + "/" + story.ToUpper();
            fullPath = dir + "/" + story.ToUpper() + ".bytes";
        }
        //Load File of AssetBundle
        AbDeferredDLSetup abVoice = null;
        if (m_abStoryDefferdDlDict.ContainsKey(story))
        {
            //読み込み済みなら何もしない
            abVoice = m_abStoryDefferdDlDict[story];
        }
        else
        {
            //読み込み
            abVoice = new AbDeferredDLSetup();
            yield return abVoice.CoRead(story);
            m_abStoryDefferdDlDict.Add(story, abVoice);
        }

        yield return SettingAssetBundle(story, dir, fullPath);

        //SFXだけ
        string storyID = story.Substring(0, 3);
        string sfxStory;
        if (storyID == "mai")
        {
            sfxStory = "main_sfx";
            dir = "Assets/BundleDeferredDL/StoryVoice/MAI/MAIN_SFX";
            fullPath = dir + "/MAIN01_SFX.bytes";
        }
        else if (storyID == "180")
        {
            sfxStory = "season_sfx";
            dir = "Assets/BundleDeferredDL/StoryVoice/SEASON/SEASON_SFX";
            fullPath = dir + "/SEASON_SFX.bytes";
        }
        else
        {
            sfxStory = storyID + "_card_sfx";
            dir = "Assets/BundleDeferredDL/StoryVoice/" + storyID.ToUpper() + "/" + sfxStory.ToUpper();
            fullPath = dir + "/" + storyID.ToUpper() + "_CARD_SFX.bytes";
        }

        AbDeferredDLSetup abBytes = null;
        if (m_abStoryDefferdDlDict.ContainsKey(sfxStory))
        {
            //読み込み済みなら何もしない
            abBytes = m_abStoryDefferdDlDict[sfxStory];
        }
        else
        {
            //読み込み
            abBytes = new AbDeferredDLSetup();
            yield return abBytes.CoRead(sfxStory);
            m_abStoryDefferdDlDict.Add(sfxStory, abBytes);

        }

        var ta = AssetBundleManager.CreateResource<TextAsset>(sfxStory, fullPath);
        if (ta == null)
        {
            yield break;
        }
        byte[] table = ta.bytes;

        if (!UsndManager.LoadBinaryTable(table, LoadingStorySfx))
        {
            Log("Failed to load binary table " + fullPath);
        }
        else
        {
            Log("Success to load binary table " + fullPath);
        }

        string[] sfxs = UsndManager.GetAudioClipNameLoadId(LoadingStorySfx);
        Log(sfxs.Length.ToString() + " amount of sfxs");


        AbDeferredSetup abSfx = null;
        if (m_abStoryDefferdDict.ContainsKey("audio"))
        {
            abSfx = m_abStoryDefferdDict["audio"];
        }
        else
        {
            abSfx = new AbDeferredSetup();
            yield return abSfx.CoRead("audio");
            m_abStoryDefferdDict.Add("audio", abSfx);
        }


        {
            List<AbAsyncLoadRequest> loadList = new List<AbAsyncLoadRequest>();
            List<string> loadLabels = new List<string>();
            string sfxPathName = "Assets/BundleDeferred/StorySfx/audio";

            for (int i = 0; i < sfxs.Length; ++i)
            {
                string audioResource = sfxPathName + "/" + sfxs[i] + ".wav";
                if (AssetBundleManager.ContainsResource("audio", audioResource))
                {
                    Log(audioResource + " is contains.");
                    //読み込み
                    if (UsndManager.FindLabel(sfxs[i]))
                    {
                        var reqAudio = AssetBundleManager.CreateResourceAsync<AudioClip>("audio", audioResource);
                        loadList.Add(reqAudio);
                        loadLabels.Add(sfxs[i]);
                        while (!reqAudio.isDone)
                        {
                            yield return null;
                        }
                        Log(i + " : " + audioResource);
                    }
                    else
                    {
                        Log(audioResource+" is not found.");
                    }

                }
                else
                {
                    Log("bundle(" + sfxPathName + "/" + sfxs[i] + ".wav) is not contains.");
                }
            }

            for (int i = 0; i < loadList.Count; ++i)
            {
                while (!loadList[i].isDone)
                {
                    yield return null;
                }
                UsndManager.AddAudioClip(loadList[i].GetAsset<AudioClip>());
                UsndManager.SetAudioClipToLabel(loadLabels[i]);
            }
        }

        yield return null;
    }

    public static void UnloadStorySounds(string dataName)
    {
        if (m_abStoryDefferdDict.ContainsKey(dataName))
        {
            m_abStoryDefferdDict[dataName].Dispose();
            m_abStoryDefferdDict.Remove(dataName);
        }
        if (m_abStoryDefferdDlDict.ContainsKey(dataName))
        {
            m_abStoryDefferdDlDict[dataName].Dispose();
            m_abStoryDefferdDlDict.Remove(dataName);
        }
        string sfxStory = dataName.Substring(0, 3) + "_card_sfx";
        if (m_abStoryDefferdDlDict.ContainsKey(sfxStory))
        {
            m_abStoryDefferdDlDict[sfxStory].Dispose();
            m_abStoryDefferdDlDict.Remove(sfxStory);
        }
    }

    public static void UnloadStorySoundsAll()
    {
        foreach (var wk in m_abStoryDefferdDict)
        {
            wk.Value.Dispose();
        }
        m_abStoryDefferdDict.Clear();

        foreach (var wk in m_abStoryDefferdDlDict)
        {
            wk.Value.Dispose();
        }
        m_abStoryDefferdDlDict.Clear();
    }


    private static IEnumerator SettingAssetBundle(string abname, string dir, string fullPath)
    {
        //残ったボイスは消す
        UsndManager.RemoveLabelLoadId(LoadingStoryVoice);

        //BytesAssetの読み込み
        var ta = AssetBundleManager.CreateResource<TextAsset>(abname, fullPath);
        if (ta == null)
        {
            yield break;
        }
        byte[] table = ta.bytes;

        if (!UsndManager.LoadBinaryTable(table, LoadingStoryVoice))
        {
            Log("Failed to load binary table " + abname.ToUpper());
        }
        else
        {
            Log("Success to load binary table " + abname.ToUpper());
        }

        string[] voices = UsndManager.GetAudioClipNameLoadId(LoadingStoryVoice);
        for (int i = 0; i < voices.Length; ++i)
        {
            var ac = AssetBundleManager.CreateResource<AudioClip>(abname, dir + "/" + voices[i] + ".wav");

            var reqAudio =
              AssetBundleManager.CreateResourceAsync<AudioClip>(abname,
                                                                dir + "/" + voices[i] + ".wav");
            if (reqAudio == null)
            {
                continue;
            }
            yield return new WaitWhile( () => !reqAudio.isDone);

            ac = reqAudio.GetAsset<AudioClip>();
            if (ac != null)
            {
                UsndManager.AddAudioClip(ac);
                UsndManager.SetAudioClipToLabel(voices[i]);
            }
        }

        yield return null;

    }

    public static void UnsetupAssetBundle(int id)
    {
        UsndManager.UnloadAudioDataLoadId(id);
    }
    
  private void PlayVoiceFromAssetBundle(string label)
  {
    if (UsndManager.Play(label) == AudioDefine.INSTANCE_ID_ERROR)
    {
      Log("Error Usnd " + label);
    }

    ResetVoiceQueue();
  }

  private static IEnumerator LoadVoiceDeferred(
      string abname, 
      string dir,
      string fname, 
      string bytefile,
      CharaId actor,
      int loadId)
  {
    AbDeferredSetup ab;

    if (m_abVoiceDefferdDict.ContainsKey(abname))
    {
      //読み込み済みなので何もしない
      ab = m_abVoiceDefferdDict[abname];
    }
    else
    {
      //読み込み
      ab = new AbDeferredSetup();
      yield return ab.CoRead(abname);
      m_abVoiceDefferdDict.Add(abname, ab);
    }

    //BytesAssetの読み込み
    TextAsset ta = AssetBundleManager.CreateResource<TextAsset>(abname, bytefile);
    byte[] table = ta.bytes;
    if (!UsndManager.LoadBinaryTable(table, loadId + (int)actor))
    {
      Log("Failed to load binary table " + bytefile);
    }
    else
    {
      Log("Success to load binary table " + bytefile);
    }

    string[] voices = UsndManager.GetAudioClipNameLoadId(loadId + (int)actor);
    Log(voices.Length.ToString() + " amount of voices");

    List<AbAsyncLoadRequest> loadList = new List<AbAsyncLoadRequest>();

    for (int i = 0; i < voices.Length; ++i)
    {
      var audioRes = AssetBundleManager.CreateResource<AudioClip>(abname, dir + "/" + voices[i] + ".wav");
      UsndManager.AddAudioClip(audioRes);
      UsndManager.SetAudioClipToLabel(voices[i]);
    }

      if( loadId == SoundPlayer.MenuLoadingVoice )
      {
          MenuloadingFlag[(int)actor] = false;
      }
      if( loadId == SoundPlayer.BattleLoadingVoice )
      {
          BattleloadingFlag[(int)actor] = false;
      }
      if( loadId == SoundPlayer.LoadingVoice )
      {
          loadingFlag[(int)actor] = false;
      }
      
    yield return null;
  }

  private static IEnumerator LoadSfxDeferred(string story)
  {
    string[] sfxs;

    using (var ab = new AbDeferredDLSetup())
    {
      yield return ab.CoRead(story);

      string wordName = story.ToUpper();

      //カード専用のロード
      string pathName;
      string fileName;

      if (wordName.Substring(0, 3) == "MAI")
      {
        pathName = "Assets/BundleDeferredDL/StoryVoice/MAI/MAIN_SFX";
        fileName = "MAIN01_SFX.bytes";
      }
      else if (wordName.Substring(0, 3) == "180")
      {
        pathName = "Assets/BundleDeferredDL/StoryVoice/SEASON/SEASON_SFX";
        fileName = "SEASON_SFX.bytes";
      }
      else
      {
        pathName = "Assets/BundleDeferredDL/StoryVoice/" + wordName.Substring(0, 3) + "/" + wordName.Substring(0, 3) + "_CARD_SFX";
        fileName = wordName.Substring(0, 3) + "_CARD_SFX.bytes";
      }

      Log(pathName + "/" + fileName);

      var ta = AssetBundleManager.CreateResource<TextAsset>(story, pathName + "/" + fileName);
      byte[] table = ta.bytes;

      if (!UsndManager.LoadBinaryTable(table, LoadingStorySfx))
      {
        Log("Failed to load binary table " + fileName);
      }
      else
      {
        Log("Success to load binary table " + fileName);
      }

      sfxs = UsndManager.GetAudioClipNameLoadId(LoadingStorySfx);
      Log(sfxs.Length.ToString() + " amount of sfxs");
    }
    using (var ab = new AbDeferredSetup())
    {
      yield return ab.CoRead("audio");

      List<AbAsyncLoadRequest> readList = new List<AbAsyncLoadRequest>();
      List<string> readLabels = new List<string>();
      string pathName = "Assets/BundleDeferred/StorySfx/audio";

      for (int i = 0; i < sfxs.Length; ++i)
      {
        var audioResource = pathName + "/" + sfxs[i] + ".wav";
        if (AssetBundleManager.ContainsResource("audio", audioResource))
        {
          Log(audioResource + " is contains.");
          if (UsndManager.FindLabel(sfxs[i]))
          {
            var recAudio = AssetBundleManager.CreateResourceAsync<AudioClip>("audio", audioResource);
            readList.Add(recAudio);
            readLabels.Add(sfxs[i]);
          }
          else
          {
            Log(audioResource + " is already loaded.");
          }
        }
        else
        {
          Log("bundle(" + pathName + "/" + sfxs[i] + ".wav) is not contains.");
        }
      }


      for (int i = 0; i < readList.Count; ++i)
      {
        while (!readList[i].isDone)
        {
          yield return null;
        }
        UsndManager.AddAudioClip(readList[i].GetAsset<AudioClip>());
        UsndManager.SetAudioClipToLabel(readLabels[i]);
      }

      yield return null;
    }
  }
  
  
  
  private static void ResetVoiceQueue()
  {
    voiceRequiredFile = string.Empty;
    voiceRequiredPath = string.Empty;
  }

  public static bool LoadBgmFromAssetBundle(string fileName)
  {
    
    string inGameVoiceDir = "Assets/BundleDeferred/Music/" + fileName.ToLower();
    string inGameVoiceFullPath = inGameVoiceDir + "/" + fileName + ".bytes";
    instance.StartCoroutine(LoadBgmDeferredDL(
        fileName.ToLower(),
        inGameVoiceDir,
        inGameVoiceFullPath));
    
    return true;
  }

  private static IEnumerator LoadBgmDeferredDL(
      string abname, 
      string dir,
      string bytefile)
  {
    using (var ab = new AbDeferredDLSetup())
    {
      yield return ab.CoRead(abname);

      //BytesAssetの読み込み
      var ta = AssetBundleManager.CreateResource<TextAsset>(abname, bytefile);
      byte[] table = ta.bytes;
      if (!UsndManager.LoadBinaryTable(table, LoadingBgmFromAB))
      {
        Log("Failed to load binary table " + bytefile);
      }
      else
      {
        Log("Success to load binary table " + bytefile);
      }

      string[] musics = UsndManager.GetAudioClipNameLoadId(LoadingBgmFromAB);
      Log(musics.Length.ToString() + " amount of BGMs");

      List<AbAsyncLoadRequest> loadList = new List<AbAsyncLoadRequest>();
      string bgmPathName = "Assets/BundleDeferred/Music/abbgm00";

      for (int i = 0; i < musics.Length; ++i)
      {
        var audioResource = bgmPathName + "/" + musics[i] + ".wav";

        var ac = AssetBundleManager.CreateResource<AudioClip>(abname, dir + "/" + musics[i] + ".wav");

        if (AssetBundleManager.ContainsResource("abbgm00", audioResource))
        {
          Log(audioResource + " is contains.");
          var req = AssetBundleManager.CreateResourceAsync<AudioClip>("abbgm00", audioResource);
          loadList.Add(req);
        }
        else
        {
          Log("bundle(" + bgmPathName + "/" + musics[i] + ".wav) is not contains.");
          continue;
        }

        var current = loadList[loadList.Count - 1];
        while (!current.isDone)
          {
            yield return null;
          }
        AudioClip x = current.GetAsset<AudioClip>();
        if(x == null)
          {
            Log("x = null");
          }
        else
          {
            UsndManager.AddAudioClip( current.GetAsset<AudioClip>() );
          }
      }
    
      UsndManager.SetAudioClipToLabelLoadId(LoadingBgmFromAB);


      yield return null;
    }
  }

  private static IEnumerator PartiallyLoadBgmFromAssetBundle(string abname, string symbol)
  {
    string dir = "Assets/BundleDeferred/Music/" + abname.ToUpper();
    string byteFile = dir + "/" + symbol + ".bytes";
    AbDeferredSetup ab;

    if (m_abBgmDefferdDict.ContainsKey(abname))
    {
      //読み込み済みなので何もしない
      ab = m_abBgmDefferdDict[abname];
    }
    else
    {
      //読み込み
      ab = new AbDeferredSetup();
      yield return ab.CoRead(abname);
      m_abBgmDefferdDict.Add(abname, ab);
    }

    TextAsset ta = AssetBundleManager.CreateResource<TextAsset>(abname, byteFile);
    if (ta == null)
    {
      Log("Cannot create 'TextAsset' " + byteFile);
      yield break;
    }

    byte[] table = ta.bytes;
    if (!UsndManager.LoadBinaryTable(table, LoadingBgmFromAB))
    {
      Log("Failed to load binary table " + byteFile);
    }
    else
    {
      Log("Success to load binary table " + byteFile);
    }

    string music = UsndManager.GetAudioClipName(symbol);
    if (music != null)
    {
      var audioResource = dir + "/" + music + ".wav";
      var ac = AssetBundleManager.CreateResource<AudioClip>(abname, audioResource);

      if (AssetBundleManager.ContainsResource(abname, audioResource))
      {
        Log(audioResource + " is contains.");
      }
      else
      {
        Log("bundle(" + dir + "/" + music + ".wav) is not contains.");
      }

      UsndManager.AddAudioClip(ac);
      UsndManager.SetAudioClipToLabel(symbol);

      AssetBundleBgmTrackNumb = UsndManager.Play(symbol);

      yield return null;
    }
    else
    {
      Log("GetAudioClipName(" + symbol + ") is failed.");
      AssetBundleBgmTrackNumb = AudioDefine.INSTANCE_ID_ERROR;
      yield return null;
    }
  }

  public static bool RemoveBgm(string symbol)
  {
    if (UsndManager.CanRemoveLabel(symbol))
    {
      if (UsndManager.RemoveLabel(symbol))
      {
        if (m_abBgmDefferdDict.ContainsKey(symbol))
        {
          m_abBgmDefferdDict[symbol].Dispose();
          m_abBgmDefferdDict.Remove(symbol);
        }

        Log(symbol + " is removed.");
        return true;
      }
      else
      {
        Log(symbol + " is failed to remove.");
        return false;
      }
    }
    else
    {
      Log(symbol + " is unable to remove.");
      return false;
    }
  }

  public static void RemoveBgmAll()
  {
      StopAll();   

    UsndManager.RemoveLabelLoadId(LoadingBgmFromAB);

    foreach (var wk in m_abBgmDefferdDict)
    {
      wk.Value.Dispose();
    }
    m_abBgmDefferdDict.Clear();
  }

  public static bool IsItLoaded(string symbol)
  {
    bool flag = false;

    string[] load_name = UsndManager.GetLabelNameList();
    for (int i = 0; i < load_name.Length; ++i)
    {
      if (load_name[i] == symbol)
      {
        flag = true;
      }
    }
    return flag;
  }

  public static void StartDucking()
  {
    float vol = UsndManager.GetCategoryVolume("BGM");
    UsndManager.SetDucking("BGM", vol/2);
  }
  public static void StopDucking()
  {
    UsndManager.ResetDucking("BGM");
  }

  private static void Log(object message, UnityEngine.Object context=null)
  {
  }
};
