/*
 * Drives the dungeon result window for sub-quests and the main-quest reward. Init hides the
 * template node, destroys the nodes and reward thumbnails left from an earlier run, then clones
 * the template once per sub-quest. Callers fill those nodes through GetSubQuests or GetSubQuest,
 * then run CoPlay, which plays them one after another. AddRewardMainQuest adds a reward thumbnail
 * under m_thumb and switches the window to main-quest mode by hiding the sub-quest button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using QmaEnums;

namespace DungeonResult
{
	/// <summary>
	/// ダンジョンサブクエスト
	/// </summary>
	public class SubQuestWindow : MonoBehaviour
	{
		[SerializeField]
		[ObjNullChecker.NotNull]
		[Header("GameObjects")] private GameObject m_objSrcSubQuestClear;
		[SerializeField]
		[ObjNullChecker.NotNull]
		private SubQuestNode m_objSrcSubQuestNode;
		[SerializeField]
		[ObjNullChecker.NotNull]
		private Transform m_transformQuestNodeRoot;

		[SerializeField]
		[ObjNullChecker.NotNull]
		private GameObject m_thumb;		//Windowのサムネを出す場所
		[SerializeField]
		[ObjNullChecker.NotNull]
		private GameObject m_button;		//サブクエスト用のボタン
		
		[SerializeField]
		[ObjNullChecker.NotNull]
		private TextMeshProUGUI m_textQuestClear;	//クエストクリア報酬テキスト

		bool m_isFirst = false;		//初回チェック

		/// <summary>
		/// Clones created by AddSubQuest, in creation order; CoPlay and GetSubQuest index into this
		/// list.
		/// </summary>
		List<SubQuestNode> m_subQuestNodes = new List<SubQuestNode>();
		/// <summary>
		/// Main-quest reward thumbnails, destroyed together with the sub-quest nodes on the next
		/// Init.
		/// </summary>
		List<ResultThumb> m_resultThumbListMain = new List<ResultThumb>();


		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="subQuestNum">サブクエスト数</param>
		public void Init(int subQuestNum)
		{
			m_objSrcSubQuestNode.gameObject.SetActive(false);

			ClearAllSubQuests();

			for (int i = 0; i < subQuestNum; i++)
			{
				// サブクエスト追加
				AddSubQuest();
			}
		}

		/// <summary>
		/// 再生
		/// </summary>
		/// <returns></returns>
		public IEnumerator CoPlay()
		{
			// Nodes play strictly in order: the next one starts only after the previous node's
			// CoPlay coroutine has ended.
			for (int i = 0; i < m_subQuestNodes.Count; i++)
			{
				yield return m_subQuestNodes[i].CoPlay();
				// The 0.1 second pause is added only after a node that reports its play as
				// complete.
				if (m_subQuestNodes[i].isPlayComplete())
				{
					yield return new WaitForSeconds(0.1f);
				}
			}
		}

        /// <summary>
        /// サブクエストのNodeControllerを取得
        /// </summary>
        /// <returns></returns>
		public List<SubQuestNode> GetSubQuests()
		{
			return m_subQuestNodes;
		}
        /// <summary>
        /// サブクエストのNodeControllerを取得
        /// </summary>
        /// <param name="idx">NodeController番号</param>
        /// <returns></returns>
        public SubQuestNode GetSubQuest(int idx)
        {
            // Out-of-range indexes return null instead of throwing, including every index when
            // Init created no nodes.
            if (0 > idx || idx >= m_subQuestNodes.Count)
            {
                return null;
            }
            return m_subQuestNodes[idx];
        }

        /// <summary>
        /// メインのクエスト報酬をセット
        /// </summary>
        /// <param name="itemCategory">報酬のカテゴリ</param>
        /// <param name="id">報酬のID</param>
        /// <param name="num">報酬の数</param>
        public void AddRewardMainQuest(ItemCategory itemCategory, uint id,uint num)
        {
			AddMainQuest(itemCategory, id, num);
        }

		/// <summary>
		/// 初回チェックをする
		/// </summary>
		/// <param name="isFirst">true = 初回</param>
		public void SetIsFirstMainQuest(bool isFirst)
		{
			m_isFirst = isFirst;
			if(m_isFirst)
			{
				m_textQuestClear.text = "初回クリア報酬";
			}
			else
			{
				m_textQuestClear.text = "クリア報酬";
			}
		}

        void Awake()
        {
			// Unity's bool test is false for an unassigned or destroyed object, so the template is
			// hidden only when it is really there.
			if (m_objSrcSubQuestNode)
			{
				m_objSrcSubQuestNode.gameObject.SetActive(false);
			}
        }

		/// <summary>
		/// メインのクエスト
		/// </summary>
		/// <param name="itemCategory"></param>
		/// <param name="id"></param>
		/// <param name="num"></param>
		void AddMainQuest(QmaEnums.ItemCategory itemCategory, uint id,uint num)
		{
			// An All category adds nothing and leaves the button state unchanged.
			if (ItemCategory.All == itemCategory)
			{
				return;
			}

			// Each call adds another thumbnail; earlier ones remain until ClearAllSubQuests runs
			// from Init.
			var gameObject = new GameObject("ResultThumb");
			gameObject.transform.SetParent(m_thumb.transform, false);
			gameObject.SetActive(true);

			var thumb = gameObject.AddComponent<ResultThumb>();
			thumb.setReward(itemCategory, id);
			thumb.setNum(num);
			thumb.makeThumb();

			m_resultThumbListMain.Add(thumb);

			m_button.SetActive(false);//メインクエスト取得モード
		}

		/// <summary>
		/// サブクエストを追加
		/// </summary>
		void AddSubQuest()
		{
			// The template is active only while it is being cloned and is hidden again right
			// after, so it never shows in the window itself.
			m_objSrcSubQuestNode.gameObject.SetActive(true);
			GameObject obj = GameObject.Instantiate(m_objSrcSubQuestNode.gameObject);
			obj.transform.SetParent(m_transformQuestNodeRoot, false);
			obj.SetActive(true);

			SubQuestNode subQuestNode = obj.GetComponent<SubQuestNode>();
			m_subQuestNodes.Add(subQuestNode);

			m_objSrcSubQuestNode.gameObject.SetActive(false);
		}


		void ClearAllSubQuests()
		{
			// Destroy is deferred to the end of the frame, so the lists are cleared at once to
			// keep later calls away from the dying objects.
			for (int i = 0; i < m_subQuestNodes.Count; i++)
			{
				Destroy(m_subQuestNodes[i].gameObject);
			}
			m_subQuestNodes.Clear();

			for (int i = 0; i < m_resultThumbListMain.Count; i++)
			{
				Destroy(m_resultThumbListMain[i].gameObject);
			}
			m_resultThumbListMain.Clear();
		}
	}
}
