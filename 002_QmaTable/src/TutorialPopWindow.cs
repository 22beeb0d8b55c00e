using QScript.Function.ADV;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//*********************************************************************************
/// <summary>
/// チュートリアルポップアップ
/// </summary>
//*********************************************************************************
public class TutorialPopWindow
{
    private enum Step
    {
        Close,  // 閉じてる
        Open    // 開いてる
    }
    private Step m_Step;

    // 未設定チュートリアルフラグ取扱
    private static int m_bit_max = 31; // 整数データの取扱がコールの都合上 i32 型であるため, その利用想定に制限
    /// <summary>
    /// Number of 32-bit words written into a fresh save string; word 0 is never used for flags.
    /// </summary>
    private static int m_max_data = 10;
    private static string m_savetitle = "saveTutoPop";

    private static Dictionary<QmaEnums.TutorialInterruptType,string> titles = new Dictionary<QmaEnums.TutorialInterruptType,string>()
    {
        { QmaEnums.TutorialInterruptType.NewStudent,             Master.StringAccessor.Get("INTERRUPT_NEW_STUDENT")              },    // ニュースチューデント
        { QmaEnums.TutorialInterruptType.MainStory,              Master.StringAccessor.Get("INTERRUPT_MAIN_STORY")               },    // ちぎれ雲の勇者たち
        { QmaEnums.TutorialInterruptType.BeginnerMission,        Master.StringAccessor.Get("INTERRUPT_BEGINNER_MISSION")         },    // ビギナーミッション
        { QmaEnums.TutorialInterruptType.OnceGacha,              Master.StringAccessor.Get("INTERRUPT_ONCE_GACHA")               },    // 単発ガチャ
        { QmaEnums.TutorialInterruptType.StudentStory,           Master.StringAccessor.Get("INTERRUPT_STUDENT_STORY")            },    // 生徒ストーリー
        { QmaEnums.TutorialInterruptType.FragmentsMerge,         Master.StringAccessor.Get("INTERRUPT_FRAGMENTS_MERGE")          },    // かけら合成
        { QmaEnums.TutorialInterruptType.Album,                  Master.StringAccessor.Get("INTERRUPT_ALBUM")                    },    // アルバム
        { QmaEnums.TutorialInterruptType.WeaponChange,           Master.StringAccessor.Get("INTERRUPT_WEAPON_CHANGE")            },    // 武器変更
        { QmaEnums.TutorialInterruptType.WeeklyDungeon,          Master.StringAccessor.Get("INTERRUPT_WEEKLY_DUNGEON")           },    // 週間ダンジョン
        { QmaEnums.TutorialInterruptType.ShopChange,             Master.StringAccessor.Get("INTERRUPT_SHOP_CHANGE")              },    // 英ちぎのおしるし
        { QmaEnums.TutorialInterruptType.FragmentsLimitbreak,    Master.StringAccessor.Get("INTERRUPT_FRAGMENTS_LIMITBREAK")     },    // かけら再臨
        { QmaEnums.TutorialInterruptType.Mission,                Master.StringAccessor.Get("INTERRUPT_MISSION")                  },    // ミッション
        { QmaEnums.TutorialInterruptType.OtokuGacha,             Master.StringAccessor.Get("INTERRUPT_OTOKU_GACHA")              },    // お得ガチャ
        { QmaEnums.TutorialInterruptType.StudentTypeSkill,       Master.StringAccessor.Get("INTERRUPT_STUDENT_TYPE_SKILL")       },    // 生徒タイプ スキル
        { QmaEnums.TutorialInterruptType.StudentTypeMagic,       Master.StringAccessor.Get("INTERRUPT_STUDENT_TYPE_MAGIC")       },    // 生徒タイプ マジック
        { QmaEnums.TutorialInterruptType.CharaGrow,              Master.StringAccessor.Get("INTERRUPT_CHARA_GROW")               },    // 生徒育成
        { QmaEnums.TutorialInterruptType.QuestCapture,           Master.StringAccessor.Get("INTERRUPT_QUEST_CAPTURE")            },    // クエスト キャプチャー
        { QmaEnums.TutorialInterruptType.DropReward,             Master.StringAccessor.Get("INTERRUPT_DROP_REWARD")              },    // 追加報酬
        { QmaEnums.TutorialInterruptType.ChallangeHard,          Master.StringAccessor.Get("INTERRUPT_CHALLANGE_HARD")           }     // 上級への挑戦
    };

    /// <summary>
    /// Maps a 1-based id to a word and a bit, 31 bits per word, with word 0 skipped. Example: id 1
    /// gives idx 1, shift 0; id 32 gives idx 2, shift 0; id 31 gives idx 1, shift 30.
    /// </summary>
    private static bool getRecordIndex(ushort help_id, out int idx, out int shift)
    {
        // シフト値の算出を行い, 0インデックスのシフト値に対し, インデックスを１インクリメントする
        int id = help_id - 1;
        // Ids must be 1 or greater: id 0 gives id -1, idx 1 and shift -1.
        idx = (id / m_bit_max) + 1;
        shift = id % m_bit_max;
        return true;
    }

    private static bool isElectFlag(ushort help_id, List<uint> param) {
        int idx, shift;
        getRecordIndex(help_id, out idx, out shift);
        // The id's word must exist in the list; ids over 279 give idx 10 and fall past the 10
        // words of a fresh string.
        uint work = param[idx];
        uint flag = (work >> shift) & 1; 
        if (flag > 0) {
            return true;
        }
        return false;
    }

    private static List<uint> execElectFlag(ushort help_id, List<uint> param)
    {
        List<uint> work = param;
        int i, shift;
        getRecordIndex(help_id, out i, out shift);
        // shift is always below m_bit_max, so this branch never returns early.
        if( shift > m_bit_max ) {
            return work;
        }
        uint flag = ( work[i] >> shift ) & 1; // 該当シフト探索判定
        if( flag == 0 ) {
            // shift stays at most 30, so the int shift never reaches the sign bit.
            long data = 1 << shift;
            work[i] |= (uint)data; // 該当インデックス, シフト場所への転記           
        }
        return work;
    }

    private static List<uint> execMaskFlag(ushort help_id, List<uint> param) {
        List<uint> work = param;
        int i, shift;
        getRecordIndex(help_id, out i, out shift);
        if (shift > m_bit_max)
        {
            return work;
        }
        uint flag = (work[i] >> shift) & 1; // 該当シフト探索判定
        if (flag != 0)
        {
            long data = ~(1 << shift);
            work[i] &= (uint)data; // 該当インデックス, シフト場所への転記           
        }
        return work;
    }


    // saveFile はハイフン区切りで管理を実施
    private static string encodeData(List<uint> param) {
        // Starts null, so an empty list encodes as null. Example: words {0, 5, 255} encode as
        // "0-5-ff".
        string work = null;
        for(int i = 0; i < param.Count; i++) {
            work += System.Convert.ToString(param[i],16);
            if (i < param.Count - 1)
            {
                work += "-";
            }
        }
        return work;
    }

    private static List<uint> decodeData(string savedata)
    {
        List<uint> work = new List<uint>();
        // Every part must be valid hex; an empty part or stray text makes Convert.ToUInt32 throw.
        string[] strs = savedata.Split('-');
        foreach (string str in strs)
        {
            work.Add(System.Convert.ToUInt32(str,16));
        }
        return work;
    }

    private static string makeInitSettingFile()
    { // ０相当の初期値をセット
        List<uint> work = new List<uint>();
        for (uint i = 0; i < m_max_data; i++)
        {
            work.Add(0);
        }
        return encodeData(work);
    }

    private static bool isFirstSettingFile(string data, ushort help_id)
    {
        List<uint> work = decodeData(data);
        if( isElectFlag(help_id, work))
        {
            return false;
        }
        return true;
    }

    private static string flagOnSettingFile(string data,ushort help_id)
    {
        List<uint> work = decodeData(data);
        if( !isElectFlag(help_id, work))
        { // 該当ビット未設定時のみフラグを立てる
            work = execElectFlag(help_id, work);
        }
        return encodeData(work);
    }

    private static string flagOffSettingFile(string data, ushort help_id)
    {
        List<uint> work = decodeData(data);
        if (isElectFlag(help_id, work))
        { // 設定されている場合のみ, フラグ解除を行う
            work = execMaskFlag(help_id, work);
        }
        return encodeData(work);
    }

    private static string loadSettingFile()
    {
        // Any stored object is turned into text with ToString; a missing entry is replaced by a
        // fresh all-zero string that is not saved until a flag changes.
        object s = QmaSettingFile.GetInstance().GetSaveData(m_savetitle); // Load処理はページング対応ではないためOK
        string data = null;
        if (s != null)
        {
            data = s.ToString();
        } else {
            data=makeInitSettingFile();
        }
        return data;
    }

    private static bool saveSettingFile(string data)
    {
        QmaSettingFile.GetInstance().SetSaveData(m_savetitle, data);
        // Every flag change is written to storage at once.
        QmaSettingFile.GetInstance().Save();
        return true;
    }


    // ビットフラグ立て無しで, フラグを確認する
    static public bool isFirstAccess(QmaEnums.TutorialInterruptType tutorialInterruptType,
        bool is_save_forced = true)
    {
        string data = loadSettingFile();
        ushort help_id = (ushort)tutorialInterruptType;
        // loadSettingFile never returns null for m_max_data above 0, so this branch is not taken
        // with the current settings.
        if (data == null) { // 設定ファイルが存在しない場合はそもそも初回起動ではない
            return false;
        }
        if (isFirstSettingFile(data, help_id))
        {
            // When is_save_forced is false the check leaves the flag unset, so the same topic
            // reports first access again next time.
            if (is_save_forced)
            { // フラグを立てて終了
                data = flagOnSettingFile(data, help_id);
                saveSettingFile(data);
            }
            return true;
        }
        return false;
    }

    // 非同期になる場合は別のctrlを作って対応します
    /// <summary>
    /// ビットを立てる
    /// </summary>
    /// <param name="tutorialInterruptType">フラグの種類</param>
    public void FlagOnFirstAccess(QmaEnums.TutorialInterruptType tutorialInterruptType)
    {
        string data = loadSettingFile();
        ushort help_id = (ushort)tutorialInterruptType;
        if ( data != null)
        {
            data = flagOnSettingFile(data, help_id);
        }
        if (data != null)
        {
            saveSettingFile(data);
        }
    }

    /// <summary>
    /// 指定ビットを下す
    /// </summary>
    /// <param name="tutorialInterruptType">フラグの種類</param>
    static public void clearAccessData(QmaEnums.TutorialInterruptType tutorialInterruptType)
    {
        string data = loadSettingFile();
        ushort help_id = (ushort)tutorialInterruptType;        if (data != null)
        {
            data = flagOffSettingFile(data, help_id);
        }
        if (data != null)
        {
            saveSettingFile(data);
        }
    }
    static public void clearAccessDataAll()
    {
        string data = makeInitSettingFile();
        if (data != null)
        {
            saveSettingFile(data);
        }
    }

    /// <summary>
    /// 説明画面を開く
    /// </summary>
    /// <param name="tutorialInterruptType">説明の種類</param>
    /// <param name="callback">終了時の呼び出し</param>
    /// <returns></returns>
    public bool OpenWindow(QmaEnums.TutorialInterruptType tutorialInterruptType, Action callback = null)
    {
        // Only one help page at a time; a second call while one is open returns false and does
        // nothing.
        if (m_Step != Step.Close)
        {
            return false;
        }

        // Every interrupt type passed here must have an entry in titles, or the lookup throws
        // KeyNotFoundException.
        string title = titles[tutorialInterruptType];

        SingletonBehaviour<WebviewManager>.Instance.OpenTutorial(Utils.GetInterruptTutorialUri(tutorialInterruptType).ToString(), title,
            () =>
            {
                // The state returns to Close only through the webview's close callback.
                m_Step = Step.Close;
                if( callback != null) {
                    callback();
                }
            });

        // Set after OpenTutorial returns; a close callback that runs synchronously inside
        // OpenTutorial would be overwritten back to Open.
        m_Step = Step.Open;
        return true;
    }

    /// <summary>
    /// ポップアップウィンドウを開いたかどうか
    /// </summary>
    /// <returns>true:開いてる / false:閉じてる</returns>
    public bool isOpenWindow()
    {
        if (m_Step == Step.Open)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
    }
}
