/*
 * Lists story episodes from cleared dungeons and inserts a chapter heading each time the chapter
 * changes. Selecting an episode plays it as a Story sub-scene between black wipes. Start gathers
 * cleared dungeons through createdisplist and maps each dungeon's Normal-difficulty quest to
 * scenario ids through QuestID2ScenarioIDs. It fills the scroll content by reusing the template
 * nodes first and cloning them afterwards, then runs the base Start and wipes out. A button tap
 * goes through CallStoryScene to CoStoryPlay, which waits on the wipe and then on the sub-scene's
 * end callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Collections.Generic;
using static ObjNullChecker;
using GameObjectExtensions;

public class WorldMapStory : MyPageSceneBase
{
	
	[SerializeField]
	[HeaderAttribute("GameObjects")]
	[NotNull]
	private GameObject m_content = null;

	void Awake()
	{
		base.Awake();
		// The fade enumerator is created here and stored in the inherited CoPreExitUserProcess.
		CoPreExitUserProcess = CoFadeOut();
	}

	protected override IEnumerator Start()
	{
		List<QmaDungeonInstanceData> dispList = createdisplist();
		// This path lookup replaces the serialized m_content reference, so the hierarchy path has
		// to exist.
		Transform tt = transform.Find("Canvas/Scroll View/Viewport/Content");
		m_content = tt.gameObject;
		GameObject chapterObj = m_content.FindChild("Image");
		GameObject buttonParentObj = m_content.FindChild("node_story");
		int dispchaptercnt = 0;
		int dispbuttoncnt = 0;
		uint dispchapter = 0;

		// With no cleared dungeons the whole content is hidden, and the templates stay unfilled.
		if (dispList.Count <= 0)
		{
			m_content.SetActive(false);
		}
		else
		{
			for (int i = 0; i < dispList.Count; i++)
			{
				QmaDungeonInstanceData instanceData = dispList[i];
				QmaTableTypes.DungeonFloorDetail floor_detail = instanceData.GetQuestData(QmaEnums.DungeonDifficulty.Normal).FloorDetail;
				List<uint> scenarioList = QuestID2ScenarioIDs(floor_detail.quest_id);

				for (int qi = 0; qi < scenarioList.Count; qi++)
				{
					uint scenario_id = scenarioList[qi];
					// A scenario id of 0 adds neither a heading nor a button.
					if (0 == scenario_id)
					{
						continue;
					}
					QmaTableTypes.QuestScenarioDetail questdetail = Master.QuestScenarioAccessor.Find(scenario_id);
					uint chapter = questdetail.chapter;
					// 章が変わったら章見出しを追加
					if (dispchapter != chapter)
					{
						// For chapters 1, 1, 2 the first scenario writes CHAPTER1 into the
						// template heading and the second shares that heading. The third clones
						// the latest heading, appends it to the end of the content and writes
						// CHAPTER2 into it.
						if (dispchaptercnt > 0)
						{
							GameObject newChapterObj = Instantiate<GameObject>(chapterObj);
							newChapterObj.transform.SetParent(m_content.transform, false);
							chapterObj = newChapterObj;
						}
						TextMeshProUGUI chapterText = chapterObj.transform.Find("Chapter_Text").gameObject.GetComponent<TextMeshProUGUI>();
						chapterText.text = string.Format("CHAPTER{0}", chapter);
						dispchaptercnt++;
						dispchapter = chapter;
					}

					// The template node is used as-is for the first button; otherwise the latest node is
					// cloned and appended at the end.
					if (dispbuttoncnt > 0)
					{
						GameObject newButtonParentObj = Instantiate<GameObject>(buttonParentObj);
						newButtonParentObj.transform.SetParent(m_content.transform, false);
						buttonParentObj = newButtonParentObj;
					}
					dispbuttoncnt++;
					// The name uses the dungeon index i, so all scenarios of one dungeon get the
					// same node name.
					buttonParentObj.name = string.Format(nodename(i));
					GameObject buttonObj = buttonParentObj.FindChild("Button");
					Button button = buttonObj.GetComponent<Button>();
					// scenario_id and floor_detail are declared inside the loops, so each closure
					// captures its own values.
					button.onClick.AddListener(() => CallStoryScene(scenario_id, floor_detail.quest_id));

					TextMeshProUGUI numberText = buttonObj.transform.Find("Text_number").gameObject.GetComponent<TextMeshProUGUI>();
					numberText.text = string.Format("第 {0} 話", questdetail.number);
					TextMeshProUGUI titleText = buttonObj.transform.Find("Text_title").gameObject.GetComponent<TextMeshProUGUI>();
					string title = questdetail.title;
					titleText.text = title;

					Transform rewardTransform = buttonObj.transform.Find("reward");
					// Any reward marker on a node is hidden.
					if (rewardTransform != null)
					{
						GameObject rewardObj = rewardTransform.gameObject;
						if (rewardObj != null)
						{
							rewardObj.SetActive(false);
						}
					}
				}
			}
		}
		resetcheck(dispList);
		yield return base.Start();
		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();
	}

	protected override void Update()
	{
		base.Update();
	}

	public override void Exit()
	{
		base.Exit();
	}

	public override void ExitWithWipe(ScreenInfo.WipePattern patern)
	{
		base.ExitWithWipe(patern);
	}

	private string nodename(int i){
		return string.Format("node_story{0}", i);
	}

	private List<QmaDungeonInstanceData> createdisplist()
	{
		List<QmaDungeonInstanceData> instancelist = ResponseCacheBase<DungeonCache>.Instance.List;
		List<QmaDungeonInstanceData> dispDungeonInstanceDataList = new List<QmaDungeonInstanceData>();
		uint worldid = 0;

		// Keeps the cached dungeons whose quest is cleared on at least one difficulty, in cache
		// order.
		dispDungeonInstanceDataList.Clear();
		//いままでに開放されたストーリーのData作成
		for (int i = 0; i < instancelist.Count; i++)
		{
			uint worlddungeon = instancelist[i].DungeonId;
			uint quest_id = instancelist[i].QuestId;
			bool isClear = false;

			//クエストをクリアしているかチェック、してなかったら表示しない
			foreach (QmaEnums.DungeonDifficulty _difficulty in (QmaEnums.DungeonDifficulty[])Enum.GetValues(typeof(QmaEnums.DungeonDifficulty)))
			{
				// Difficulties with no quest data are skipped, and the loop stops at the first
				// cleared one.
				QmaDungeonInstanceData.QuestData questData = instancelist[i].GetQuestData(_difficulty);
				if (questData != null)
				{
					if(true == questData.Clear)
					{
						isClear= true;
						break;
					}
				}
			}
			//クリアしてなかったらcontinue
			if(!isClear)
			{
				continue;
			}
			//ダンジョンIDを追加
			dispDungeonInstanceDataList.Add(instancelist[i]);
			QmaTableTypes.WorldDungeonDetail worldDungeondetail = Master.WorldDungeonAccessor.FindDungeon(instancelist[i].DungeonId);
			// The first kept dungeon sets worldid, and every later kept dungeon is asserted to
			// belong to that same world.
			if(worldid==0)
			{
				worldid = worldDungeondetail.world_id;
			}else
			{
				LogUtil.Assert(worldDungeondetail.world_id == worldid);
			}
		}
		return dispDungeonInstanceDataList;
	}

	//クエストIDからストーリーシナリオIDを返す
	private List<uint> QuestID2ScenarioIDs(uint quest_id)
	{
		List<uint> scenatio_id_list = new List<uint>();
		// Runs one table lookup for each play timing, in enum order. A row counts only when its
		// quest_id matches, so there is at most one id per timing.
		foreach (QmaEnums.ScenarioPlayTiming _timing in (QmaEnums.ScenarioPlayTiming[])Enum.GetValues(typeof(QmaEnums.ScenarioPlayTiming)))
		{
			QmaTableTypes.DungeonFloorScenarioDetail scenario = Master.DungeonFloorScenarioAccessor.Find(quest_id, _timing);
			if (scenario.quest_id == quest_id)
			{
				scenatio_id_list.Add(scenario.scenario_id);
			}
		}
		return scenatio_id_list;
	}

	private void resetcheck(List<QmaDungeonInstanceData> list)
	{
	}

	public void CallStoryScene(uint scenario_id, uint quest_id)
	{
		// bFirst stays true only when no cached dungeon instance has this quest_id.
		bool bFirst = true;
		List<QmaDungeonInstanceData> instancelist = ResponseCacheBase<DungeonCache>.Instance.List;
		foreach (QmaDungeonInstanceData instanceData in instancelist)
		{
			if (instanceData.QuestId == quest_id)
			{
				bFirst = false;
				break;
			}
		}
		QmaTableTypes.QuestScenarioDetail scenario_detail = Master.QuestScenarioAccessor.Find(scenario_id);
		StartCoroutine(CoStoryPlay(scenario_detail, quest_id, bFirst));
	}

	private IEnumerator CoStoryPlay(QmaTableTypes.QuestScenarioDetail scenario_detail, uint quest_id, bool bFirst)
	{
		bool bStoryEnd = false;
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		// Waits until the black wipe reports that it has finished.
		yield return new WaitWhile(() => !ScreenInfo.IsWipeSync());

		Story.Args args = new Story.Args();
		args.questScenarilDetail = scenario_detail;
		// The sub-scene's end callback sets the flag that releases the wait that follows.
		AddSubScene("Story", args, (SceneFlowBase.UserData _userData) => { bStoryEnd = true; });
		yield return new WaitWhile(() => !bStoryEnd);

		yield return ScreenInfo.WaitWipe();
		ScreenInfo.WipeOut();
		if (bFirst)
		{
			resetcheck(createdisplist());
		}
	}

	private IEnumerator CoFadeOut()
	{
		ScreenInfo.WipeIn(ScreenInfo.WipePattern.Black, false, false, false, QmaEnums.TipsType.Other);
		yield return ScreenInfo.WaitWipe();
	}
}
