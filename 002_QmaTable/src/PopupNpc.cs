/*
 * Shows one of several NPC characters with a speech balloon. chara_tbl maps each area to a child
 * object path, SetArea turns on only the children whose area matches, and SetBalloon fills the
 * balloon either from Master.NpcWordsAccessor or from a given string. Awake caches the balloon's
 * TextMeshProUGUI and applies the inspector area, and the balloon text is only set once that text
 * was found. The static GetTiming reads, and can also rewrite, a per-area timing value kept in
 * QmaSettingFile under a key built by getKey.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PopupNpc : MonoBehaviour
{
      // Char Data
      private struct t_chara
      {
            public QmaEnums.NpcArea area;
            public string path;
            public t_chara(QmaEnums.NpcArea _area, string _path){
                  area = _area;
                  path = _path;
            }
      }

      // Char Tbl
      private static readonly t_chara[] chara_tbl = new t_chara[]{
            new t_chara( QmaEnums.NpcArea.Market,  "GameObject/npc_riel"),
            new t_chara( QmaEnums.NpcArea.Labo,    "GameObject/npc_satuki"),
            new t_chara( QmaEnums.NpcArea.Student, "GameObject/npc_garuda")
      };

      private TextMeshProUGUI m_text;
      /// <summary>
      /// Last string passed to SetBalloon; it is kept even when no text component was found.
      /// </summary>
      private string          m_worads;

      // 親キャラクターAREA
      [SerializeField]
      QmaEnums.NpcArea m_area;

      /// <summary>
      /// Prefix for the settings keys; getKey appends the area name to it.
      /// </summary>
      private static readonly string NPCWORDS_SETTEING_KEY = "NpcWordsStatus";

      //-------------------------------------------
      // MonoBehaviours
      //-------------------------------------------

      // Use this for initialization
      void Awake()
      {
            // テキストを取得
            Transform t = transform.Find("GameObject/_fukidasi/TextMeshPro Text");
            // A missing text child leaves m_text null, and SetBalloon(string) then returns before
            // touching the balloon.
            if (t != null)
            {
                  m_text = t.gameObject.GetComponent<TextMeshProUGUI>();
            }
            // 正しく設定
            SetArea(m_area);
      }

      public bool gameObjectActive
      {
            set { this.transform.gameObject.SetActive(value); }
            get { return this.transform.gameObject.active; }
      }

      // AREA変更
      public void SetArea( QmaEnums.NpcArea _area )
      {
            m_area = _area;
            // Each listed child is active only when its area equals _area, so None or an area with
            // no entry hides all of them; entries whose path is not found are skipped.
            foreach(t_chara t in chara_tbl )
            {
                  Transform transform = this.transform.Find(t.path);
                  if (transform == null)
                  {
                        continue;
                  }
                  transform.gameObject.SetActive(t.area == _area);
            }
      }

      // 吹き出しを表示/非表示
      public void SetBalloonDisp(bool _bDisp)
      {
            Transform t = transform.Find("GameObject/_fukidasi");
            if (t != null)
            {
                  t.gameObject.SetActive(_bDisp);
            }
      }

      // タイミングにあったメッセージを設定
      public void SetBalloon(QmaEnums.NpcTiming _timing = QmaEnums.NpcTiming.Normal)
      {
            // 今回メッセージを取得
            string worads = Master.NpcWordsAccessor.Find(m_area, _timing);
            // 設定
            SetBalloon(worads);
      }

      // 指定したメッセージに変更
      public void SetBalloon(string _words)
      {
            // 保持しておく
            m_worads = _words;

            if (m_text == null)
            {
                  return;
            }

            // Only an exactly empty string hides the balloon; any other value, null included,
            // shows it and is assigned to the text.
            if (_words == string.Empty)
            {
                  SetBalloonDisp(false);
            }
            else
            {
                  SetBalloonDisp(true);
                  // 表示
                  m_text.text = _words;
            }
      }

      void Start()
      {
      }

      // Update is called once per frame
      void Update()
      {
      }

      //---------------------------------------
      // static methods
      //---------------------------------------

      // タイミング取得
      static public QmaEnums.NpcTiming GetTiming( QmaEnums.NpcArea _area , bool _bUpdate = false )
      {
            // First is the fallback for an invalid area, a missing stored value, or a stored
            // number that is not a defined NpcTiming.
            QmaEnums.NpcTiming result = QmaEnums.NpcTiming.First;

            // エリアがリストから外れていたら、一番上のタイミングを返す
            if (_area == QmaEnums.NpcArea.None || (!System.Enum.IsDefined(typeof(QmaEnums.NpcArea), _area)))
            {
                  return result;
            }

            // 読み込みkey
            string key = getKey(_area);

            QmaSettingFile setting = QmaSettingFile.GetInstance();
            object data = setting.GetSaveData(key);
            if (data != null)
            {
                  // The stored object is turned into text and parsed as an int, so a non-numeric
                  // value throws here.
                  int param = int.Parse(data.ToString());
                  if (System.Enum.IsDefined(typeof(QmaEnums.NpcTiming), param))
                  {
                        result = (QmaEnums.NpcTiming)param;
                  }
            }

            // 参考情報へ誘導するものは強制的に次回へ
            if (_bUpdate && result != QmaEnums.NpcTiming.Normal)
            {
                  // The saved value changes for the next call, while this call still returns the
                  // timing read above.
                  setting.SetSaveData(key, 2);
                  setting.Save();
            }
            return result;
      }

      static private string getKey(QmaEnums.NpcArea _a)
      {
            // For example NpcArea.Market gives the key "NpcWordsStatus_Market".
            return string.Format("{0}_{1}", NPCWORDS_SETTEING_KEY, _a.ToString());
      }
}
